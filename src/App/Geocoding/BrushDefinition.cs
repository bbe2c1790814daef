/*
 * Turns a brush node into an operation, choosing image bytes first, then a reference index, then a
 * plain brush id. ToString labels it the same way, by a SHA-512 digest of the bytes or by the id.
 */
using System;
using System.Security.Cryptography;
using Zennetia.GeoBase.Compiler.Assembler;

namespace App.Geocoding
{
    class BrushDefinition : BrushNode
    {
        public int BrushId;
        public byte[] BrushData;
        /// <summary>
        /// -1 means no reference. It is only checked when BrushData is null.
        /// </summary>
        public int ReferenceIndex = -1;

        /// <summary>
        /// A single hashing instance shared by every BrushDefinition.
        /// </summary>
        static HashAlgorithm  sha = new SHA512CryptoServiceProvider();

        public override string ToString()
        {
            if (BrushData != null)
                return String.Format("BRUSH:{0}", ComputeHash(BrushData));
            return String.Format("BRUSH:{0}", BrushId);
        }

        public override Operation ToOperation()
        {
            // Data takes priority, so a node with both bytes and a reference becomes an image
            // brush.
            if (BrushData != null)
                return new ImageBrushOperation(this);
            else if (ReferenceIndex != -1)
                return new ReferenceBrushOperation(this);
            else
                return new OpCodeInstruction(OpCodes.createBrush, new int[] { BrushId });
        }

        private string ComputeHash(byte[] data)
        {
            // Gives the 64-byte digest as 128 lowercase hex characters without dashes.
            return BitConverter.ToString(sha.ComputeHash(data)).Replace("-", String.Empty).ToLower();
        }
    }
}
