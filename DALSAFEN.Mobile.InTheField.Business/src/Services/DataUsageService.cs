/*
 * Stores and purges records of REST calls through local command and query handlers, and builds an
 * HTML report of their data usage. The report groups the stored calls by exact URL and builds a
 * tree of groups from the proper prefixes of those URLs split on '/'. It then hangs each URL group
 * under the deepest prefix that matches it and renders the tree as nested collapsible divs. Group
 * byte totals are computed from their children, so every level shows the sum of what lies beneath
 * it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using DALSAFEN.Mobile.InTheField.Common.Commands;
using DALSAFEN.Mobile.InTheField.Common.Queries;
using DALSAFEN.Mobile.InTheField.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Common.RestClient;
using DALSAFEN.Shared.Mobile.Framework.RestClient;
using DALSAFEN.Shared.Mobile.Framework.Services;

namespace DALSAFEN.Mobile.InTheField.Business.Services
{
    class DataUsageService : IDataUsageService
    {
        private readonly Shared.Mobile.Framework.Common.Queries.ILocalQueryHandler<IGetRestApiHistoryQuery, IEnumerable<IRestApiCall>> _localQueryHandler;
        private readonly Shared.Mobile.Framework.Common.Commands.ILocalCommandHandler<IPurgeRestApiCallHistoryCommand> _localPurgeHandler;
        private readonly Shared.Mobile.Framework.Common.Commands.ILocalCommandHandler<ISaveRestApiCallCommand> _localSaveRestApiCallHandler;
        /// <summary>
        /// Each row that `WriteToHtml` emits calls `Toggle` with the id of the hidden div that
        /// follows it, which shows or hides that row's children.
        /// </summary>
        private const string ReportHeader = @"<html>
            <head>
                <script type=""text/javascript"">
                    function Toggle(id){
                        var element = document.getElementById(id);

                        if (element != null) {
                            if (element.style.display == ""none"") {
                                element.style.display = ""block"";
                            }
                            else{
                                element.style.display = ""none"";
                            }
                        }
                    }
                </script>
                <style>div{padding-top:5px;}</style>
            </head>
            <body>
                <h1>REST API Data usage report</h1>
                Click on a line to expand childern<br/>";
        public DataUsageService(Shared.Mobile.Framework.Common.Queries.ILocalQueryHandler<IGetRestApiHistoryQuery, IEnumerable<IRestApiCall>> localQueryHandler, 
            Shared.Mobile.Framework.Common.Commands.ILocalCommandHandler<IPurgeRestApiCallHistoryCommand> localPurgeHandler,
            Shared.Mobile.Framework.Common.Commands.ILocalCommandHandler<ISaveRestApiCallCommand> localSaveHandler)
        {
            _localQueryHandler = localQueryHandler;
            _localPurgeHandler = localPurgeHandler;
            _localSaveRestApiCallHandler = localSaveHandler;
        }

        public Task SaveRestApiCall(IRestApiCall apiCall)
        {
            try
            {
                // The catch covers only an exception thrown while the command is being started; a
                // fault inside the returned task reaches the caller.
                return _localSaveRestApiCallHandler.HandleAsync(new SaveRestApiCallCommand() { Call = apiCall });
            }
            catch(System.Exception e)
            {
                Log.Warning(e, "Error trying to save REST API use");
            }
            return Task.CompletedTask;
        }

        public Task PurgeAllHistory()
        {
            return _localPurgeHandler.HandleAsync(new PurgeCommand());
        }

        /// <summary>
        /// Groups the stored calls by URL and builds the HTML report over the URL tree.
        /// </summary>
        public async Task<string> SummarizeDataUsage()
        {
            var history = await _localQueryHandler.HandleAsync(new QueryRestApiHistoryQuery());
            var calls = new RestApiCallGroup();
            // Example: three calls to `.../items` and one to `.../orders` give two groups, holding
            // three calls and one call.
            calls.ChildCalls.AddRange(history.GroupBy(call => call.URL)
                .Select(sameUrl => new RestApiCallGroup { URL = sameUrl.Key, ChildCalls = sameUrl.ToList<IRestApiCall>() }));
            return this.GenerateReport(calls, calls.ChildCalls.Select(group => group.URL.Split('/')).ToList());
        }

        private List<RestApiCall> CreateParentTree(List<string[]> urlParts)
        {
            List<RestApiCall> allRestApiCallGroups = new List<RestApiCall>();
            foreach (string[] calls in urlParts)
            {
                for (int index = 1; calls.Length > index; index++)
                {
                    string full = string.Join("/", calls.Take(index));
                    // Prefixes shared by several URLs are added once; the lookup scans the whole
                    // list each time.
                    if (!allRestApiCallGroups.Any(group => group.URL == full))
                    {
                        allRestApiCallGroups.Add(new RestApiCallGroup() { URL = full });
                    }
                }
            }

            // Sorting longest first makes `FirstOrDefault` below return the longest matching
            // prefix, which is the nearest parent.
            allRestApiCallGroups.Sort((a, b) => b.URL.Length - a.URL.Length);

            foreach (RestApiCall group in allRestApiCallGroups)
            {
                // A group with no shorter prefix in the list gets a null parent and stays at the
                // top.
                RestApiCallGroup parent = allRestApiCallGroups.FirstOrDefault(candidate => group.URL.StartsWith(candidate.URL) && group.URL != candidate.URL) as RestApiCallGroup;
                parent?.ChildCalls.Add(group);
            }

            return allRestApiCallGroups;
        }

        private RestApiCallGroup GetRoot(List<RestApiCall> allRestApiCallGroups)
        {
            RestApiCallGroup root = allRestApiCallGroups.FirstOrDefault(parent => !allRestApiCallGroups.Any(call => (call as RestApiCallGroup)?.ChildCalls.Contains(parent) ?? false)) as RestApiCallGroup;
            while (root?.ChildCalls?.Count == 1)
            {
                root = root.ChildCalls[0] as RestApiCallGroup;
            }
            return root;
        }

        private string GenerateReport(RestApiCallGroup calls, List<string[]> urlParts)
        {
            try
            {
                // The bounds start at the opposite extremes so that the first group's times
                // replace them.
                System.DateTimeOffset start = System.DateTimeOffset.MaxValue;
                System.DateTimeOffset end = System.DateTimeOffset.MinValue;

                List<RestApiCall> allRestApiCallGroups = this.CreateParentTree(urlParts);
                RestApiCallGroup root = this.GetRoot(allRestApiCallGroups);

                foreach (var call in calls.ChildCalls)
                {
                    if (call is RestApiCallGroup group)
                    {
                        // Each URL group comes from `GroupBy`, so it holds at least one call, and
                        // `Min` and `Max` have values to compare.
                        System.DateTimeOffset groupStart = group.ChildCalls.Min(c => c.StartTime);
                        System.DateTimeOffset groupEnd = group.ChildCalls.Max(c => c.EndTime);
                        if (groupStart < start)
                        {
                            start = groupStart;
                        }
                        if (groupEnd > end)
                        {
                            end = groupEnd;
                        }
                    }
                    // An empty history leaves `root` null; the failure that follows ends in the
                    // catch and an empty report.
                    RestApiCallGroup current = root;
                    // Walks down from the root into the first child whose URL is a prefix of this
                    // group's URL, and appends the group where no child matches.
                    while (call.URL.StartsWith(current.URL))
                    {
                        RestApiCallGroup next;
                        if ((next = current.ChildCalls.FirstOrDefault(child => call.URL.StartsWith(child.URL)) as RestApiCallGroup) != null)
                        {
                            current = next;
                            continue;
                        }

                        current.ChildCalls.Add(call);
                        break;
                    }
                }

                // Root totals are sums over the whole tree through the group overrides; the
                // `00000000` format pads the byte counts to eight digits.
                return ReportHeader +
                    $"{this.FormatDataUsage(root)} total transfered over REST API calls between " + $"{start.LocalDateTime} and {end.LocalDateTime}<br/>" +
                    $"[{root.BytesSent:00000000} bytes sent / {root.BytesReceived:00000000 bytes received}]<hr>" +
                    this.WriteToHtml(root?.ChildCalls) +
                    @"</body></html>";
            }
            catch (System.Exception e)
            {
                Log.Error(e, "Error merging data usage summary report");
            }
            return string.Empty;
        }

        private string WriteToHtml(List<IRestApiCall> calls)
        {
            StringBuilder builder = new StringBuilder();
            try
            {
                if (calls != null)
                {
                    foreach (var current in calls)
                    {
                        string rollup = string.Empty;
                        if (current is RestApiCallGroup countedGroup)
                        {
                            rollup = $"{this.GetCallCount(countedGroup)} calls |";
                        }
                        // A fresh id for each row keeps every toggle tied to its own hidden child
                        // container.
                        string id = System.Guid.NewGuid().ToString();
                        // Rows with no traffic print a fixed zero size instead of the formatted
                        // size and byte counts.
                        if (current.BytesReceived == 0 && current.BytesSent == 0)
                        {
                            builder.Append(@"<div onclick=""Toggle('" + id + @"')""> " + rollup + " (0 bytes)  " + current.URL + "</div>\r\n");
                        }
                        else
                        {
                            builder.Append($@"<div onclick=""Toggle('{id}')""> {rollup} {this.FormatDataUsage(current)} [{current.BytesSent:00000000} / {current.BytesReceived:00000000}] {current.URL}</div>
");
                        }
                        builder.Append(@"<div id=""" + id + @""" style=""display:none;padding-left:20px"">");
                        if (current is RestApiCallGroup group)
                        {
                            // A group holding a single plain call shows that call's detail line
                            // directly instead of one more nested row.
                            if (group.ChildCalls.Count == 1 && !(group.ChildCalls.First() is RestApiCallGroup))
                            {
                                builder.Append(this.WriteToHtml(group.ChildCalls.First()));
                            }
                            else
                            {
                                builder.Append(this.WriteToHtml(group.ChildCalls));
                            }
                        }
                        else
                        {
                            // A plain call's hidden container holds its detail line.
                            builder.Append(this.WriteToHtml(current));
                        }
                        builder.Append("</div>\r\n");
                    }
                }
            }
            catch (System.Exception e)
            {
                Log.Error(e, "Error generating HTML for a data usage record");
            }
            return builder.ToString();
        }

        private string WriteToHtml(IRestApiCall current)
        {
            string mbps = "?";
            // Example: 125,000 bytes in total over 0.5 s gives 1,000,000 bits / 0.5 = 2,000,000
            // bit/s, shown as `2.00` Mbps.
            long bits = ((current.BytesReceived + current.BytesSent) * 8);
            double seconds = (current.EndTime - current.StartTime).TotalMilliseconds / 1000;
            // A zero or negative duration leaves the rate as `?` and avoids dividing by zero.
            if (seconds > 0)
            {
                mbps = ((bits / seconds) / (1000 * 1000)).ToString("0.00");
            }

            return $"{current.StartTime:yyyy-MM-dd HH:mm:ss} | {current.Caller} | HTTP {current.ResponseCode} | {(current.EndTime - current.StartTime).TotalMilliseconds:0,0} ms | {mbps} Mbps";
        }

        /// <summary>
        /// Uses binary steps: 1023 gives `1023 bytes`, 1536 gives `1.50 KB`, and 3,145,728 gives
        /// `3.00 MB`.
        /// </summary>
        private string FormatDataUsage(IRestApiCall parent)
        {
            long total = parent.BytesSent + parent.BytesReceived;
            if (total < 1024)
            {
                return $"{total} bytes";
            }
            if (total < 1024 * 1024)
            {
                return $"{total / 1024.0:0.00} KB";
            }
            return $"{total / (1024 * 1024.0):0.00} MB";
        }

        /// <summary>
        /// Counts plain calls through any depth of nested groups; a plain call passed in directly
        /// counts as 1.
        /// </summary>
        private int GetCallCount(IRestApiCall source)
        {
            if (source is RestApiCallGroup group)
            {
                int count = 0;
                foreach (var call in group.ChildCalls)
                {
                    if (call is RestApiCallGroup)
                    {
                        count += this.GetCallCount(call);
                    }
                    else
                    {
                        ++count;
                    }
                }
                return count;
            }

            return 1;
        }

        private class PurgeCommand : IPurgeRestApiCallHistoryCommand
        {
        }

        private class QueryRestApiHistoryQuery : IGetRestApiHistoryQuery
        {
        }

        /// <summary>
        /// The getters always sum the children, so values written through the setters go to the
        /// base properties and are not shown for a group.
        /// </summary>
        private class RestApiCallGroup : RestApiCall
        {
            public List<IRestApiCall> ChildCalls { get; set; } = new List<IRestApiCall>();

            public override long BytesReceived
            {
                // A null child list counts as zero bytes.
                get => this.ChildCalls?.Sum(c => c.BytesReceived) ?? 0;
                set => base.BytesReceived = value;
            }

            public override long BytesSent
            {
                get => this.ChildCalls?.Sum(c => c.BytesSent) ?? 0;
                set => base.BytesSent = value;
            }
        }

        private class SaveRestApiCallCommand : ISaveRestApiCallCommand
        {
            public IRestApiCall Call { get; set; }
        }
    }
}
