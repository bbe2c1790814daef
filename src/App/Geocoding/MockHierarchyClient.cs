/*
 * Stands in for a network client by replaying recorded replies from a folder. The request is
 * serialised to bytes and matched exactly against the *.request files there, and the same-named
 * *.response file is opened as the reply. RequestVersion decides both the request encoding (XML
 * below protocol 4, JSON otherwise) and how the reply stream is labelled, so it and MockDirectory
 * must be set before Schedule is called.
 */
using System;
using System.IO;
using Zennetia.GeoBase;

namespace App.Geocoding
{
    internal class MockHierarchyClient : IGeoClient
    {
        private string _mockFolderPath;

        public MockHierarchyClient() { }

        public string MockDirectory
        {
            get { return _mockFolderPath; }
            // Stored as a full path, so a relative value is resolved against the current working
            // directory at the moment it is set.
            set { _mockFolderPath = Path.GetFullPath(value); }
        }

        public ContractionHierarchiesClient Client { get; set; }

        /// <summary>
        /// Gets the directory containing the mocks.
        /// </summary>
        public string Label
        {
            get { return _mockFolderPath; }
        }

        public Version RequestVersion { get; set; }

        public static string FindMockFile(string path, string extension, byte[] expectedContent) {
            // Only the top folder is searched, and the first file whose bytes equal the request
            // wins; with no match a FileNotFoundException is thrown.
            var requestFiles = Directory.GetFiles(path, "*.request", SearchOption.TopDirectoryOnly);
            foreach (var requestFile in requestFiles) {
                var reqBytes = File.ReadAllBytes(requestFile);
                if (ArrayUtils.AreEqual(reqBytes, expectedContent))
                    return Path.Combine(path, Path.GetFileNameWithoutExtension(requestFile) + "." + extension);
            }
            throw new FileNotFoundException("No mock request found");
        }

        public BodyStream Schedule(TimeSpan timeout, ApiRequest writer) {
            try {
                var ms = new byte[0];

                using (var requestStream = new MemoryStream()) {
                    if (RequestVersion < ApiVersionChecker.ProtocolVersion4)
                        writer.WriteXml(requestStream);
                    else
                        writer.WriteJson(requestStream);

                    ms = requestStream.ToArray();
                }

                var responseFile = FindMockFile(MockDirectory, "response", ms);

                var ff = new FileStream(responseFile, FileMode.Open, FileAccess.Read);
                var br = new BinaryReader(ff);
                // Consumes the first four bytes of the response file so that the BodyStream starts
                // reading after them.
                br.ReadInt32();

                if (RequestVersion < ApiVersionChecker.ProtocolVersion4)
                    return new BodyStream(ff, Client, ResponseFormat.Xml2, ApiVersionChecker.ProtocolVersion1, new Action[0]);
                else
                    return new BodyStream(ff, Client, ResponseFormat.Json, ApiVersionChecker.ProtocolVersion4, new Action[0]);
            } catch (FileNotFoundException ex) {
                throw ex;
            }
        }

        /// <summary>
        /// The callbacks are not invoked; the reply is returned directly, and no timeout is
        /// applied.
        /// </summary>
        public BodyStream Schedule(ApiRequest request, RouteCallback onSuccess, RouteCallback onFailure)
        {
            return Schedule(TimeSpan.Zero, request);
        }

        public BodyStream Schedule(TimeSpan timeout, ApiRequest request, RouteCallback callback)
        {
            return Schedule(TimeSpan.Zero, request);
        }
    }
}
