/*
 * Persists five-minute statistics as text pages of "index,json" lines in a StatsStorage, with one
 * page per StatsPageKey bucket, and reads them back as StatBlock lists. StoreStatBlocks writes
 * each incoming array into the current bucket page. It adds onto the last stored line, flushes the
 * page when the bucket changes and runs CollateDay when the date moves forward. CollateDay joins a
 * day's bucket pages into a single day page, fills the gaps with empty blocks and then removes the
 * source pages. GetStatBlocks walks each requested day, reads either the live bucket pages or the
 * collated day page, and regroups the slots to the requested collation. StoreStatBlocks and
 * GetStatBlocks both take mCurrentBlockLock, and any CollateDay call they make takes
 * mCollationLock inside it.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Text;
using Zennetia.GeoBase.Diagnostics;
using Zennetia.GeoBase.Exceptions;
using Zennetia.GeoBase.GeoStream;
using Zennetia.GeoBase.GeoStream.Server;
using Zennetia.GeoBase.Serialization;
using Server = Zennetia.GeoBase.GeoStream.Server;

namespace App.Geocoding
{
    internal class FileStatsStore
    {

        #region Private members
     
        /// <summary>
        /// App settings key that names the plugin assembly, without its ".dll" extension, which
        /// Init loads from the bin directory.
        /// </summary>
        private const string StatisticsDataSourcePlugin = "StatisticsDataSourcePlugin";
        /// <summary>
        /// App settings key whose value is passed to the plugin loader. The plugin is tried only
        /// when this key and StatisticsDataSourcePlugin are both non-empty.
        /// </summary>
        private const string StatisticsDataSourcePluginStorageKey = "StatisticsDataSourcePluginStorageKey";

        /// <summary>
        /// Bucket size used for every write page. Its integer value is used as minutes
        /// (TimeSpan.FromMinutes), and that value divided by 5 gives the number of five-minute
        /// slots in one page.
        /// </summary>
        private const Server.Statistics.Collation BaseCollation = Server.Statistics.Collation.TwoHourCollation;

        /// <summary>
        /// Logger for parse failures and plugin setup. Every constructor sets it before storage is
        /// built, so Init and the factory callback can already log.
        /// </summary>
        private readonly ILogger mLogger;

        /// <summary>
        /// Key of the bucket page written most recently. Null until the first store, which tells
        /// StoreStatBlocks there is no earlier page to finish.
        /// </summary>
        private StatsPageKey mCurrentBlock;
        /// <summary>
        /// Start time of the last written bucket, computed as the date plus slot index × 5 minutes.
        /// A change in this value means the incoming data belongs to a new page.
        /// </summary>
        private DateTime mCurrentBlockStart;
        /// <summary>
        /// Backing store for all page reads and writes. Init may replace the local store with a
        /// plugin wrapper.
        /// </summary>
        internal StatsStorage Storage;
        /// <summary>
        /// Guards the current-block fields during writes. Reads also hold it for their whole
        /// duration, so they never see a page halfway through a rewrite.
        /// </summary>
        private readonly object mCurrentBlockLock = new object();
        /// <summary>
        /// Serializes CollateDay, so two callers cannot both build and store the same day page and
        /// then delete its sources twice.
        /// </summary>
        private readonly object mCollationLock = new object();
        /// <summary>
        /// Day whose collation is still pending. It starts at the UTC date at construction and
        /// moves forward once the previous day has been collated.
        /// </summary>
        private DateTime mCurrentDate = DateTime.UtcNow.Date;
        /// <summary>
        /// The arrayLength from the last store call, -1 at first. Any change in it, including the
        /// very first call, makes the new page get flushed.
        /// </summary>
        private int mCurrentDayStartingBlockIndex = -1;

        #endregion

        #region StatisticsDataSource Factory

        /// <summary>
        /// Builds the default storage from a file path and storage key. A configured plugin may
        /// wrap that storage (see Init).
        /// </summary>
        public FileStatsStore(ILogger pLogger, String pFilePath, String pStorageKey)
        {
            mLogger = pLogger;
            Storage = Init(pFilePath, pStorageKey);
        }

        /// <summary>
        /// The factory receives this instance, so the storage it creates can hold a reference back
        /// to the store. Storage is still unassigned while the factory runs.
        /// </summary>
        internal FileStatsStore(ILogger pLogger, Func<FileStatsStore, StatsStorage> pStatisticsDataFactory)
        {
            mLogger                 = pLogger;
            Storage                 = pStatisticsDataFactory(this);
        }

        /// <summary>
        /// Uses an already-built storage as it is, with no plugin lookup.
        /// </summary>
        internal FileStatsStore(ILogger pLogger, StatsStorage pStorage)
        {
            mLogger                 = pLogger;
            Storage                 = pStorage;
        }

        public string DisplayName
        {
            get { return "File Stats Store"; }
        }

        /// <summary>
        /// One day, expressed as 1440 minutes. This matches the 1440-minute limit used when padding
        /// a day with blank blocks.
        /// </summary>
        public TimeSpan GetDayPeriod()
        {
            return TimeSpan.FromMinutes(1440);
        }

        /// <summary>
        /// Width of one slot. Every slot index is turned into a time by multiplying it by 5
        /// minutes.
        /// </summary>
        public TimeSpan GetSampleInterval()
        {
            return TimeSpan.FromMinutes(5);
        }

        /// <summary>
        /// Always builds a local store first, so the method has a working fallback whether or not a
        /// plugin is configured or loads.
        /// </summary>
        private StatsStorage Init(string pFilePath, string pStorageKey)
        {
            StatsStorage storage = new LocalStatsStorage(pFilePath, mLogger, pStorageKey);

            // A global setting can skip plugin detection completely and keep the local store.
            if (GeoStreamSettings.SkipStatisticsDataSourcePluginCheck)
            {
                return storage;
            }

            var configKeyVal = ConfigurationManager.AppSettings[StatisticsDataSourcePlugin];
            var configStorageVal = ConfigurationManager.AppSettings[StatisticsDataSourcePluginStorageKey];
            if (!String.IsNullOrEmpty(configKeyVal) && !String.IsNullOrEmpty(configStorageVal))
            {
                mLogger.Info("StatisticsDataSourcePlugin key found: {0}", configKeyVal);
                // Example: setting value "Foo" resolves to "<BinDirectory>/Foo.dll".
                var path = String.Format("{0}/{1}.dll", GeoStreamSettings.BinDirectory, configKeyVal);
                // If the loader calls the callback with an IDataStore, the local store is wrapped
                // in a PluginStatsStorage. CollateDay is passed in so the wrapper can request day
                // collation. If the callback is never called, the local store stays in place.
                GeoStreamSettings.TryLoadPlugin<IDataStore<string>>(path, mLogger, x => { storage = new PluginStatsStorage(mLogger, pStorageKey, storage, x, CollateDay); }, mLogger, configStorageVal);
            }
            else
            {
                // Reached when either key is missing or empty. The local store is kept.
                mLogger.Info("No {0} or {1} key set in web.config, local statistics data source initialized instead.", StatisticsDataSourcePlugin, StatisticsDataSourcePluginStorageKey);
            }

            return storage;
        }

        #endregion
    
        #region Statistics
        
        /// <summary>
        /// Handles putting received stats into the correct files
        /// </summary>
        /// <param name="stats"></param>
        /// <param name="arrayLength"></param>
        /// <param name="receivedTime"></param>
        public void StoreStatBlocks(StatBlock[] stats, int arrayLength, DateTime receivedTime)
        {
            // Both values come from receivedTime. thisIndex is rounded down to the first slot of
            // its bucket, so every store call within one bucket starts at the same index.
            var thisBlock   = StatsHelper.CreateBucket(receivedTime, BaseCollation);
            var thisIndex   = _GetIndex(receivedTime, BaseCollation);
            
            // Finishing the old page, writing the new data and updating the current-block fields
            // must happen as one step. Otherwise two concurrent stores could each see the old
            // mCurrentBlockStart.
            lock (mCurrentBlockLock)
            {
                //handles multiple statistics files per day
                var thisBlockStart = receivedTime.Date.AddMinutes(thisIndex * 5);
                // No page switch happens on the very first store (mCurrentBlock is null) or while
                // receivedTime stays in the same bucket.
                if (mCurrentBlock != null &&
                    mCurrentBlockStart != thisBlockStart)
                {
                    // Before writing to the new bucket, the stats are written to the previous
                    // bucket's page up to its last slot. This completes the slots that ended after
                    // the last store call.
                    _SwitchedStatBlocks(receivedTime, stats);
                }

                // Writes slots from the page's last stored index, or from thisIndex if the page is
                // empty, through arrayLength inclusive. The stats array therefore needs at least
                // arrayLength + 1 entries.
                _AddStatistics(thisBlock, stats, thisIndex, arrayLength);
                // Must run after the page is written, because it may flush that page and then
                // trigger day collation.
                _UpdateCurrentDayInformation(thisBlock, receivedTime.Date, arrayLength);
                mCurrentBlockStart = thisBlockStart;
            }
        }

        private void _SwitchedStatBlocks(DateTime receivedTime, StatBlock[] stats)
        {
            // Steps back one full bucket from receivedTime, which lands inside the bucket that has
            // just ended.
            var timeSpanBlockOffset         = TimeSpan.FromMinutes((int)BaseCollation);
            var previousCollationBlockTime  = receivedTime.Subtract(timeSpanBlockOffset);

            var listBlock   = StatsHelper.CreateBucket(previousCollationBlockTime, BaseCollation);
            var listIndex   = _GetIndex(previousCollationBlockTime, BaseCollation);
            // Last slot of that bucket. Example: with 4 slots per bucket and a listIndex of 8,
            // slots 8 through 11 are written.
            var maxIndex    = listIndex + (int)BaseCollation / 5 - 1;
            
            _AddStatistics(listBlock, stats, listIndex, maxIndex);
            // Flushes the page that was current before this call. mCurrentBlock has not been
            // updated yet at this point.
            Storage.FlushBlock(mCurrentBlock);
        }

        private void _AddStatistics(StatsPageKey pCollectionBlock, StatBlock[] pStats, int pIndex, int pMaxIndex)
        {
            var prefix = _GetStatistics(pCollectionBlock) ?? string.Empty;
            // Start offset of the page's final line, or -1 when the page has at most 4 characters
            // and is treated as empty.
            var prefixStartIndex = _GetBlockIndex(prefix);
            var startIndex = pIndex;
                
            // When earlier lines exist, pIndex is ignored and writing resumes at the stored index.
            // Stats are indexed by absolute slot number, so pStats must reach that index.
            if (prefixStartIndex >= 0)
            {
                var prefixStat = prefix.Substring(prefixStartIndex);
                prefix = prefix.Substring(0, prefixStartIndex);
                startIndex = _GetIndex(prefixStat);
                // The tail taken in the previous step still ends with "\r\n". Parsing only reads
                // the index before the first comma and the JSON after it, so the old text is
                // replaced in full.
                prefix = prefix + _BlockToString(startIndex, _BlockFromString(prefixStat) + pStats[startIndex]) + "\r\n";
                ++startIndex;
            }

            for (var id = startIndex; id <= pMaxIndex; id++)
            {
                prefix = prefix + _BlockToString(id, pStats[id]) + "\r\n";
            }

            // Replaces the page with the rebuilt text. Nothing is appended.
            Storage.UpdateBlock(pCollectionBlock, prefix);
        }

        /// <summary>
        /// The parameter shadows the field. It is the new page, and it is flushed whenever the
        /// arrayLength differs from the previous call.
        /// </summary>
        private void _UpdateCurrentDayInformation(StatsPageKey mCurrentBlock, DateTime dateTime, int arrayLength)
        {
            if(mCurrentDayStartingBlockIndex != arrayLength)
            {
                Storage.FlushBlock(mCurrentBlock);
            }
            // The current page is tracked only after the flush decision has been made.
            this.mCurrentBlock                  = mCurrentBlock;
            mCurrentDayStartingBlockIndex       = arrayLength;

            //Checks day collation pre-calculation.
            if (dateTime > mCurrentDate)
            {
                // When data first arrives for a later date, the pending day is collated. The null
                // suffix means only the default server's pages are used.
                CollateDay(mCurrentDate, null);
                mCurrentDate = dateTime;
            }
        }

        /// <summary>
        /// Builds and stores a day page once, then returns the cached copy on later calls. A day
        /// page that is missing, empty or holds the "Needs Collation" marker counts as absent.
        /// pFileNameSuffix selects the server's pages.
        /// </summary>
        public string CollateDay(DateTime dateTime, string pFileNameSuffix)
        {
            string collation;
            var block = StatsHelper.CreateBucket(dateTime, Server.Statistics.Collation.DayCollation, pFileNameSuffix);
            lock (mCollationLock)
            {
                if (!_StatisticsDayBlockExist(dateTime, pFileNameSuffix))
                {
                    var date = dateTime.Date;
                    // Last tick of the day, so the series covers the whole day.
                    var endDate = dateTime.Date.AddDays(1).AddTicks(-1);

                    var matchingBlocks = StatsHelper.BuildTimeSeries(date, endDate, Server.Statistics.Collation.TwoHourCollation, pFileNameSuffix);

                    var matchingBlocksWithData = new List<StatsPageKey>();

                    var scb = new StringBuilder();
                    var previousEntryIndex = -1;
                    
                    foreach (var matchingBlock in matchingBlocks)
                    {
                        // A blocking read is used so the page content is final before it is merged
                        // and deleted.
                        var collationString = _GetStatistics(matchingBlock, true);
                        if (collationString != null)
                        {
                            // A page is recorded for deletion only if it returned content, whether
                            // or not any of its lines parsed.
                            matchingBlocksWithData.Add(matchingBlock);
                        }
                        int firstIndex;

                        int endIndex;
                        string statBlockString;
                        if (!_TryGetStatBlockStringAndIndices(collationString, out statBlockString, out firstIndex, out endIndex, dateTime))
                        {
                            continue;
                        }

                        // Fills any slots missing between the end of the previous page and the
                        // start of this one. Example: if the previous page ended at slot 5 and
                        // this one starts at 8, empty slots 6 and 7 are inserted. Slots after the
                        // last page are not padded.
                        if ((previousEntryIndex + 1) < firstIndex)
                        {
                            _FillInBlanks(scb, previousEntryIndex + 1, firstIndex - 1, dateTime);
                        }

                        scb.Append(statBlockString);
                        previousEntryIndex = endIndex;
                    }

                    collation = scb.ToString();
                    // The day page is stored before the source pages are removed, so the data
                    // exists in at least one place at all times.
                    Storage.StoreCollation(block, collation); 
                    Storage.RemoveBlock(matchingBlocksWithData);
                }
                else
                {
                    collation = Storage.GetBlock(block);
                }
            }
        
            return collation;
        }

        /// <summary>
        /// Normalizes one page. It returns the parseable lines in order, inserts empty blocks for
        /// skipped indices and reports the first and last index found. Lines that fail to parse are
        /// logged and dropped, and a later line fills their gap. It returns false for null or empty
        /// input, or when no line parses.
        /// </summary>
        private bool _TryGetStatBlockStringAndIndices(string collationString, out string statBlockString, out int startIndex, out int endIndex, DateTime baseDate)
        {
            startIndex      = -1;
            endIndex        = -1;
            statBlockString = string.Empty;
            var sb          = new StringBuilder();

            if (string.IsNullOrEmpty(collationString))
            {
                return false;
            }

            var blocks = collationString.Split(new[] {"\r\n", "\n"}, StringSplitOptions.RemoveEmptyEntries);

            foreach (var blockString in blocks)
            {
                try
                {
                    int i;
                    // Parsing is done only to validate the line and read its index. The original
                    // text is copied unchanged.
                    _GetStatBlockFromString(blockString, out i);

                    if (startIndex == -1)
                    {
                        startIndex = i;
                    }
                    if (endIndex != -1)
                    {
                        if (endIndex + 1 < i)
                        {
                            _FillInBlanks(sb, endIndex + 1, i - 1, baseDate);
                        }
                    }
                    // AppendLine uses Environment.NewLine. Readers split on both "\r\n" and "\n".
                    sb.AppendLine(blockString);
                    endIndex = i;
                }
                catch(Exception e)
                {
                    mLogger.LogException(e, "Block could not be parsed during collation. Block: {0}", blockString);
                }

            }


            statBlockString = sb.ToString();

            return !string.IsNullOrEmpty(statBlockString);
        }

        private void _FillInBlanks(StringBuilder sb, int startIndex, int endIndex, DateTime baseDate)
        {
            // Does nothing when startIndex is negative. Because the loop bounds are inclusive,
            // startIndex greater than endIndex also adds nothing.
            if (startIndex < 0)
            {
                return;
            }
            for (var i = startIndex; i <= endIndex; i++)
            {
                sb.AppendLine(_BlockToString(i, baseDate));
            }
        }

        private string _BlockToString(int index, DateTime baseDate)
        {
            // An empty block whose time is the slot's start. Example: index 14 gives 01:10 on
            // baseDate.
            return _BlockToString(index, Server.Statistics.GetEmptyBlock(baseDate.Date.AddMinutes(index*5)));
        }

        /// <summary>
        /// Returns a list of stat blocks between startDate and endDate that
        /// </summary>
        /// <param name="statViews"></param>
        /// <param name="startDate"></param>
        /// <param name="endDate"></param>
        /// <param name="queryDateTime"></param>
        /// <param name="pCollation"></param>
        /// <param name="pServer">Server data to pull from.  " " or "This Server" is the default server.  Can also be "All" or "Aggregated" for getting historic data, or a specific server name</param>
        /// <returns></returns>
        public List<StatBlock> GetStatBlocks(List<StatView> statViews, DateTime startDate, DateTime endDate, DateTime queryDateTime, int pCollation, string pServer)
        {
            // The requested collation is turned into a slot count: the number of five-minute slots
            // merged into each returned block.
            var collation = StatsHelper.ToSlotCount(pCollation);

            pServer = _ConvertServerString(pServer);

            return GetStatBlocks(startDate, endDate, queryDateTime, collation, pServer);
        }

        /// <summary>
        /// this converts reserved strings to actual server items used for data calls.
        /// </summary>
        /// <param name="pServer"></param>
        /// <returns></returns>
        private string _ConvertServerString(string pServer)
        {
            // Any other name passes through unchanged as a specific server.
            var ret = pServer;

            // * or All are to get aggregated blocks
            if (Server.Statistics.HasAggregatedRequestFlag(pServer))
            {
                // Aggregated requests fall back to the default server (null) when the storage is
                // not distributed.
                ret = Storage.Distributed ? "Aggregated" : null;
            }
            else if (String.Equals(pServer, "This Server"))
            {
                ret = null;
            }
            return ret;
        }

        /// <summary>
        /// Returns a list of stat blocks between startDate and endDate that
        /// </summary>
        /// <param name="startDate"></param>
        /// <param name="endDate"></param>
        /// <param name="queryDateTime"></param>
        /// <param name="pCollation"></param>
        /// <param name="pServer">Server data to pull from.  Null is the default server. Can also be "Aggregated" for getting historic data, or a specific server name.</param>
        public List<StatBlock> GetStatBlocks(DateTime startDate, DateTime endDate, DateTime queryDateTime, int pCollation, string pServer)
        {            
            
            var blocks      = new List<StatBlock>();
            // Aggregated data is read per date and is never collated here.
            var useNetwork  = pServer != null && pServer.Equals("Aggregated");

            // Days on or after previousDate are in the live window. Older days are expected to
            // have a collated day page.
            var lastDayThreshold    = queryDateTime.Subtract(Server.Statistics.ThriceDaysOld);
            var previousDate        = lastDayThreshold.Date;
            var currentDate         = startDate.Date;

            // The lock is held for the whole range, so stores wait until the read finishes. Any
            // CollateDay call made here takes mCollationLock inside this lock.
            lock (mCurrentBlockLock)
            {
                // Visits every calendar day from startDate's date through endDate inclusive.
                for (; currentDate <= endDate; currentDate = currentDate.AddDays(1))
                {
                    // An old day with no day page is collated on demand. The calculated branch
                    // below then reads the result.
                    if (currentDate < previousDate && !useNetwork && !_StatisticsDayBlockExist(currentDate, pServer))
                    {
                        CollateDay(currentDate, pServer);
                    }

                    List<StatBlock> dayBlocks;
                    // A live day that already has a day page is also read from that page.
                    if (currentDate >= previousDate && !_StatisticsDayBlockExist(currentDate, pServer))
                    {
                        //day requested is in the live-data-collection period.
                        dayBlocks = GetDateDataLive(currentDate, queryDateTime, pCollation, pServer);
                    }
                    else
                    {
                        //day requested was already calculated and stored historically
                        dayBlocks = GetDateDataCalculated(currentDate, queryDateTime, pCollation, pServer);
                    }

                    // Past days with no data come back as a full day of empty blocks. Today is
                    // left empty.
                    if (dayBlocks.Count == 0 && currentDate < queryDateTime.Date)
                    {
                        dayBlocks = Get5MinuteBlankList(currentDate, queryDateTime, pCollation);
                    }

                    // Days that lie completely inside the range are added without filtering.
                    if (currentDate > startDate && currentDate.AddDays(1) <= endDate)
                    {
                        blocks.AddRange(dayBlocks);
                        continue;
                    }

                    if (dayBlocks.Count <= 0) continue;

                    // Edge days are trimmed to the half-open interval [startDate, endDate).
                    var inRange = dayBlocks.FindAll(x =>
                    {
                        var time = x.Time;
                        return time >= startDate && time < endDate;
                    });

                    blocks.AddRange(inRange);
                }
            }

            return blocks;
        }

        private List<StatBlock> GetDateDataLive(DateTime dateTime, DateTime queryDateTime, int pCollation, string pServer)
        {
            var blocks  = new List<StatBlock>();
            var date    = dateTime.Date;
            // The day's end is capped at queryDateTime, so pages later than the query time are not
            // requested.
            var endDate = dateTime.Date.AddDays(1).AddTicks(-1);

            if (endDate > queryDateTime)
            {
                endDate = queryDateTime;
            }

            var matchingBlocks  = StatsHelper.BuildTimeSeries(date, endDate, Server.Statistics.Collation.TwoHourCollation, pServer);
            var collation       = pCollation;

            _CreateStatBlocksFromBlocks(matchingBlocks, dateTime, collation, blocks);
            return blocks;
        }

        /// <summary>
        /// mapIndex counts slots across all pages of the day. Each line's stored index is used only
        /// to insert empty blocks for skipped slots, and the block itself goes at mapIndex. Each
        /// output block covers collation × 5 minutes.
        /// </summary>
        private void _CreateStatBlocksFromBlocks(List<StatsPageKey> matchingBlocks, DateTime dateTime, int collation, List<StatBlock> blocks)
        {
            var mapIndex    = 0;
            var multiple    = collation * 5;

            foreach (var block in matchingBlocks)
            {
                var collationString = _GetStatistics(block, false) ?? string.Empty;

                using (var reader = new StringReader(collationString))
                {
                    while (true)
                    {
                        var line = reader.ReadLine();
                        if (line == null)
                        {
                            break;
                        }

                        int count;
                        try
                        {
                            // Lines without a parseable index before a comma are logged and
                            // skipped without advancing mapIndex.
                            count = _GetIndex(line);
                        }
                        catch (Exception e)
                        {
                            mLogger.LogException(e, "Line missing index; ignoring. Line: '{0}'", line);
                            continue;
                        }

                        for (; mapIndex < count; mapIndex++)
                        {
                            // Blank slots are timed at the start of the output block, which is
                            // date + multiple × blocks.Count. Example: with collation 3 and one
                            // block already present, the time is 00:15.
                            var blankSb = Server.Statistics.GetEmptyBlock(dateTime.Date.AddMinutes(multiple * blocks.Count));
                            _TryAddBlock(blankSb, blocks, mapIndex, collation);
                        }

                        // A parse failure here yields an empty block instead of an exception.
                        var sb = _BlockFromString(dateTime.Date.AddMinutes(multiple * blocks.Count), line);
                        _TryAddBlock(sb, blocks, mapIndex, collation);
                        mapIndex++;
                    }
                }
            }
        }

        /// <summary>
        /// Reads the collated day page. Lines are placed by their order in the page, not by their
        /// stored index. Collation filled the internal gaps, so the two normally match.
        /// </summary>
        private List<StatBlock> GetDateDataCalculated(DateTime dateTime, DateTime queryDateTime, int pCollation, string pServer)
        {
            var       blocks          = new List<StatBlock>();
            var       block           = StatsHelper.CreateBucket(dateTime, Server.Statistics.Collation.DayCollation, pServer);
            var       collationString = _GetStatistics(block) ?? string.Empty;
              
            var       mapIndex        = 0;
            var       collation       = pCollation;
            var multiple = collation * 5;
              using (var reader = new StringReader(collationString))
            {                
                while (true)
                {
                    var line = reader.ReadLine();
                    if (line == null)
                    {
                        break;
                    }

                    var sb = _BlockFromString(dateTime.Date.AddMinutes(multiple* blocks.Count), line);
                    _TryAddBlock(sb, blocks, mapIndex, collation);
                    mapIndex++;
                }
            }

            // For past days, pads the list to the end of the day with empty blocks.
            Get5MinuteBlankList(blocks, queryDateTime, dateTime, collation);

            return blocks;
        }

        private void _TryAddBlock(StatBlock pBlock, List<StatBlock> blocks, int index, int collation)
        {
            // A slot whose index is a multiple of collation starts a new output block. Other slots
            // are added onto the last block. Example: with collation 3, slots 0–2 form block 0 and
            // slots 3–5 form block 1.
            if (index % collation == 0)
            {
                blocks.Add(pBlock);
            }
            else
            {
                blocks[blocks.Count - 1] = blocks[blocks.Count - 1] + pBlock;
            }
        }

        private List<StatBlock> Get5MinuteBlankList(DateTime dateTime, DateTime queryDateTime, int collation)
        {
            var blocks = new List<StatBlock>();
            Get5MinuteBlankList(blocks, queryDateTime, dateTime, collation);
            return blocks;
        }

        private void Get5MinuteBlankList(List<StatBlock> blocks, DateTime queryDateTime, DateTime dateTime, int collation)
        {
            // Only days before the query date are padded. The current day is left open.
            if (dateTime < queryDateTime.Date)
            {
                var multiple = collation * 5;
                // Padding resumes right after the existing blocks. Example: with collation 3 (15
                // minutes) and 90 blocks, padding starts at minute 1350 and adds 6 blocks, ending
                // at 1425.
                var startingIndex = blocks.Count*multiple;
                while (startingIndex < 1440)
                {
                    blocks.Add(Server.Statistics.GetEmptyBlock(dateTime.Date.AddMinutes(startingIndex)));
                    startingIndex = startingIndex + multiple;
                }
            }
        }

        #region Aggregation Statistics calculation

        public Dictionary<string, string> GetPageMetadata(DateTime startDate, DateTime endDate, DateTime queryDateTime)
        {
            var currDateTime    = startDate;
            var servers         = new Dictionary<string, string>();

            // The end is extended to the last tick of its day, then capped at the query time.
            endDate = endDate.AddDays(1).AddTicks(-1);
            if (endDate > queryDateTime)
            {
                endDate = queryDateTime;
            }

            while (currDateTime <= endDate)
            {
                // Past days are read from day pages. Today is read from bucket pages. The loop
                // step matches the page size, taken as minutes from the enum value.
                var collation       = currDateTime < queryDateTime.Date ? Server.Statistics.Collation.DayCollation : Server.Statistics.Collation.TwoHourCollation;
                var block           = new StatsPageKey(currDateTime, collation);
                var newServers      = Storage.GetServersPath(block);

                foreach (var newServer in newServers.Keys)
                {
                    // When a server name appears in several pages, the value from the later page
                    // wins.
                    servers[newServer] = newServers[newServer];
                }

                currDateTime = currDateTime.AddMinutes((int)collation);
            }

            return servers;
        }

		public List<string> GetStoredNames()
		{
			return Storage.GetSubServers();
		}

       
        #endregion

        /// <summary>
        /// Parses the index that prefixes a statistics line.
        /// </summary>
        private int _GetIndex(string pIndex)
        {
            // Returns -1 for an empty string. A null string, or text without a comma or with a
            // non-numeric prefix, throws instead.
            var result = -1;
            if (pIndex != string.Empty)
            {
                result = int.Parse(pIndex.Substring(0, pIndex.IndexOf(',')));
            }

            return result;
        }

        /// <summary>
        /// Finds where the last line starts. The backward search begins 4 characters from the end,
        /// so the trailing "\r\n" is not matched. Example: for "0,{a}\r\n1,{b}\r\n" it returns the
        /// offset of "1,". It returns 0 for a single line and -1 for text of 4 characters or fewer.
        /// </summary>
        private int _GetBlockIndex(string pPrefix)
        {
            var result = -1;
            if (pPrefix.Length > 4)
            {
                result = pPrefix.LastIndexOf("\n", pPrefix.Length - 4, StringComparison.Ordinal);
                if (result == -1)
                {
                    result = 0;
                }
                else
                {
                    result++;
                }
            }

            return result;
        }

        private StatBlock _BlockFromString(string pValuesWithIndex)
        {
            // Used when only the values matter. The time is set to DateTime.MinValue.
            return _BlockFromString(DateTime.MinValue, pValuesWithIndex);
        }

        /// <summary>
        /// Never throws. Any parse failure is logged and replaced by an empty block at pDateTime,
        /// so callers keep one block per line.
        /// </summary>
        private StatBlock _BlockFromString(DateTime pDateTime, string pValuesWithIndex)
        {
            var block = default(StatBlock);
            
            try
            {
                int index;
                block = _GetStatBlockFromString(pValuesWithIndex, out index);
                block.Time = pDateTime;
            }
            catch (JSONFormatException exception)
            {
                block = _LogFormatException(exception, "Input JSON string is invalid, replacing with an empty placeholder. Invalid JSON: {0}", pValuesWithIndex, pDateTime);
            }
            catch (UnknownJSONTypeException exception)
            {
                block = _LogFormatException(exception, "Type in the input JSON string was not recognized, replacing with an empty placeholder. JSON string: {0}", pValuesWithIndex, pDateTime);
            }
            catch (UnexpectedArgumentException exception)
            {
                block = _LogFormatException(exception, "Input line is invalid, replacing with an empty placeholder. Invalid line: {0}", pValuesWithIndex, pDateTime);
            }
            catch (Exception exception)
            {
                // Also writes the raw line at Info level for errors of unexpected types.
                mLogger.Info(pValuesWithIndex);
                block = _LogFormatException(exception, "Unexpected error when deserializing stat block, replacing with an empty placeholder. Invalid line: {0}", pValuesWithIndex, pDateTime);
            }
            return block;
        }

        private StatBlock _GetStatBlockFromString(string pValuesWithIndex, out int pIndex)
        {
            // The index is parsed first. So text without a comma already fails inside _GetIndex,
            // and only empty input reaches the comma check below.
            pIndex = _GetIndex(pValuesWithIndex);

            var valuesIndex = pValuesWithIndex.IndexOf(',');
            if (valuesIndex < 0)
            {
                throw new UnexpectedArgumentException("Expected comma in StatBlock string");
            }

            var jsonString = pValuesWithIndex.Substring(valuesIndex + 1);
            // Everything after the first comma is parsed as JSON. Commas inside the JSON are kept.
            return JSONFormatter.Deserialize<StatBlock>(jsonString);
        }

        private StatBlock _LogFormatException(Exception exception, string pMessage, string pStatBlockString, DateTime pDateTime)
        {
            mLogger.LogException(exception, pMessage, pStatBlockString);
            return Server.Statistics.GetEmptyBlock(pDateTime);
        }

        private string _BlockToString(int index, StatBlock value)
        {
            // Produces "index,text" from the block's string form. That text must be JSON that the
            // readers can deserialize.
            return string.Format("{0},{1}", index, value);
        }

        private int _GetIndex(DateTime dateTime, Server.Statistics.Collation pBlockSize)
        {
            // The collation value divided by 5 gives the number of slots per bucket.
            var intBlockSize    = (int)pBlockSize;

            var multiple        = intBlockSize / 5;
            var index           = Server.Statistics.CalcTotalMinutes(dateTime);

            // Integer division rounds down to the bucket's first slot. Example: with 4 slots per
            // bucket, 10 becomes 8.
            return index / multiple * multiple;
        }

        #endregion
    
        #region File accessor methods

        private string _GetStatistics(StatsPageKey dateTimeUtc)
        {
            return _GetStatistics(dateTimeUtc, false);
        }

        private string _GetStatistics(StatsPageKey dateTimeUtc, bool blocking)
        {
            // Aggregated keys are read per date. The blocking flag does not apply to them.
            if (dateTimeUtc.Server != null && dateTimeUtc.Server.Equals("Aggregated"))
            {
                return Storage.ReadBlockContentForDate(dateTimeUtc);
            }
            
            if (blocking)
            {
                // Blocking reads are used where content must be final, as in collation.
                return Storage.ReadBlockContent(dateTimeUtc);
            }

            return Storage.GetBlock(dateTimeUtc);
        }

        private bool _StatisticsDayBlockExist(DateTime dateTime, string pServer)
        {
            var block   = StatsHelper.CreateBucket(dateTime, Server.Statistics.Collation.DayCollation, pServer);
            var data    = Storage.ReadBlockContent(block);

            // The "Needs Collation" marker counts as absent, so a marked day is rebuilt.
            return !string.IsNullOrEmpty(data) && !data.Equals("Needs Collation");
        }

        #endregion
    }

}
