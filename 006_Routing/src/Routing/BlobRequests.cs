/*
 * Builds ApiRequest objects for blob, page, metadata, range, container, record and batch calls,
 * each a fixed mix of verb string, action path, API version, Kind and positional parameters. Every
 * public builder funnels into CreateRequest or CreatePostRequest, which trim the path, turn the
 * parameters into strings and add a fixed header, plus a second one while the static
 * DisableBlobCDN switch is on. Many builders then swap in a query dictionary holding a fresh
 * random Guid, and the offset-aware builders add range headers last. Nothing is sent here; callers
 * get the finished object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Routing
{
    internal static class BlobRequests
    {
        /// <summary>
        /// Read when each request is built, so a change affects only requests created afterwards;
        /// being static, one value holds for every caller.
        /// </summary>
        internal static bool DisableBlobCDN { get; set; }

        internal static ApiRequest CreateDefaultRequest()
        {
            // Passes no parameters, so Parameters becomes an empty array, and the query dictionary
            // stays the empty one from the constructor.
            return CreateRequest(ResourceStrings.GetString(381252), ResourceStrings.GetString(381259), 1.0m, Kind.Primary);
        }

        internal static ApiRequest GetBlobIfModified(Guid id, DateTime? modifiedSince)
        {
            // The Guid becomes the only path parameter, in its default hyphenated text form.
            var request = CreateRequest(ResourceStrings.GetString(381252), ResourceStrings.GetString(381270), 2.0m, Kind.Secondary, new object[1] { id.ToString() });
            request.IfModifiedSince = modifiedSince;
            var query = new Dictionary<string, string>();
            // A new random Guid on every call gives this query entry a value that differs for each
            // request built.
            query.Add(ResourceStrings.GetString(381293), Guid.NewGuid().ToString());
            request.QueryStringParameters = query;
            return request;
        }

        internal static ApiRequest GetBlobIfModifiedSecure(Guid id, DateTime? modifiedSince)
        {
            // Same shape as GetBlobIfModified, but with another verb string and API version 1.0
            // instead of 2.0.
            var request = CreateRequest(ResourceStrings.GetString(381300), ResourceStrings.GetString(381270), 1.0m, Kind.Secondary, new object[1] { id.ToString() });
            request.IfModifiedSince = modifiedSince;
            var query = new Dictionary<string, string>();
            query.Add(ResourceStrings.GetString(381293), Guid.NewGuid().ToString());
            request.QueryStringParameters = query;
            return request;
        }

        internal static ApiRequest GetBlobRequest(Guid id, string name, YearWeek week = null)
        {
            // Blob and page requests differ only in the verb string handed to CreateLogoRequest.
            return CreateLogoRequest(ResourceStrings.GetString(381300), id, name, week);
        }

        internal static ApiRequest GetPageRequest(Guid id, string name, YearWeek week = null)
        {
            return CreateLogoRequest(ResourceStrings.GetString(381252), id, name, week);
        }

        private static ApiRequest CreateLogoRequest(string method, Guid id, string name, YearWeek week)
        {
            ApiRequest request;
            // Without a week the path gets two parameters; with one it gets a third.
            if (week == null)
            {
                request = CreateRequest(method, ResourceStrings.GetString(381309), 1.0m, Kind.Secondary, new object[2]
                {
                    id.ToString(),
                    name
                });
            }
            else
            {
                request = CreateRequest(method, ResourceStrings.GetString(381309), 1.0m, Kind.Secondary, new object[3]
                {
                    id.ToString(),
                    name,
                    week.ToString().Remove(4, 1)
                });
            }
            var query = new Dictionary<string, string>();
            query.Add(ResourceStrings.GetString(381293), Guid.NewGuid().ToString());
            request.QueryStringParameters = query;
            return request;
        }

        internal static ApiRequest GetBlobEndpoint(Guid id, DateTime? modifiedSince, bool flag)
        {
            var request = CreateRequest(ResourceStrings.GetString(381252), ResourceStrings.GetString(381352), 2.0m, Kind.Secondary, new object[2]
            {
                id.ToString(),
                (!flag) ? ResourceStrings.GetString(381393) : ResourceStrings.GetString(43001)
            });
            request.IfModifiedSince = modifiedSince;
            var query = new Dictionary<string, string>();
            query.Add(ResourceStrings.GetString(381293), Guid.NewGuid().ToString());
            request.QueryStringParameters = query;
            return request;
        }

        internal static ApiRequest GetMetadata(Guid id, string name)
        {
            // Shares its path with GetRange but uses another verb; neither of them sets
            // IfModifiedSince.
            var request = CreateRequest(ResourceStrings.GetString(381300), ResourceStrings.GetString(381404), 2.0m, Kind.Tertiary, new object[2]
            {
                id.ToString(),
                name
            });
            var query = new Dictionary<string, string>();
            query.Add(ResourceStrings.GetString(381293), Guid.NewGuid().ToString());
            request.QueryStringParameters = query;
            return request;
        }

        internal static ApiRequest GetRange(Guid id, string name, long? offset = null)
        {
            var request = CreateRequest(ResourceStrings.GetString(381252), ResourceStrings.GetString(381404), 2.0m, Kind.Tertiary, new object[2]
            {
                id.ToString(),
                name
            });
            var query = new Dictionary<string, string>();
            query.Add(ResourceStrings.GetString(381293), Guid.NewGuid().ToString());
            request.QueryStringParameters = query;
            // Range headers are added only for a positive offset: null, 0 or a negative value
            // leaves the request without them.
            if (offset.HasValue && offset > 0)
            {
                AddRangeHeaders(request, offset.Value);
            }
            return request;
        }

        internal static ApiRequest ListContainers(DateTime? modifiedSince, string name)
        {
            // Here name is the only path parameter; a null name makes the ToString call in
            // CreateRequest throw NullReferenceException.
            var request = CreateRequest(ResourceStrings.GetString(381252), ResourceStrings.GetString(381437), 2.0m, Kind.Tertiary, new object[1] { name });
            request.IfModifiedSince = modifiedSince;
            var query = new Dictionary<string, string>();
            query.Add(ResourceStrings.GetString(381293), Guid.NewGuid().ToString());
            request.QueryStringParameters = query;
            return request;
        }

        internal static ApiRequest CreateRecordRequest(PackageItem item, long? offset = null)
        {
            // Six parameters in a fixed order: provider, name, major, minor, base flag and format;
            // CreateRecordBody repeats this list with another verb.
            var request = CreateRequest(ResourceStrings.GetString(381252), ResourceStrings.GetString(381468), 1.0m, Kind.Secondary, new object[6]
            {
                item.ProviderGuid,
                item.Name,
                item.VersionNumber.Major,
                item.VersionNumber.Minor,
                (!item.Version.IsBase) ? 0 : 1,
                item.Format
            });
            // Same offset rule as GetRange: with no positive offset, no range headers are added.
            if (offset.HasValue && offset > 0)
            {
                AddRangeHeaders(request, offset.Value);
            }
            return request;
        }

        internal static ApiRequest CreateRecordBody(PackageItem item)
        {
            return CreateRequest(ResourceStrings.GetString(381300), ResourceStrings.GetString(381468), 1.0m, Kind.Secondary, new object[6]
            {
                item.ProviderGuid,
                item.Name,
                item.VersionNumber.Major,
                item.VersionNumber.Minor,
                (!item.Version.IsBase) ? 0 : 1,
                item.Format
            });
        }

        internal static ApiRequest BuildBatchRequest(IEnumerable<PackageItem> items)
        {
            // Builds the list once for the loop; items.First() then enumerates the original
            // sequence again and throws InvalidOperationException when it is empty.
            var list = items.ToList();
            // Only the first item's ProviderGuid reaches the request, as its one path parameter;
            // the other items add only their body lines.
            var ownerId = items.First().ProviderGuid;
            var body = new StringBuilder();
            foreach (var item in list)
            {
                // Each item becomes one line of name, major, minor, base flag and format joined by
                // a resource-string separator; AppendLine ends every line, the last included, with
                // Environment.NewLine.
                body.AppendLine(string.Join(ResourceStrings.GetString(2283), item.Name, item.VersionNumber.Major,
                    item.VersionNumber.Minor, (!item.Version.IsBase) ? 0 : 1, item.Format));
            }
            // The whole text goes into PostData; the verb is fixed inside CreatePostRequest.
            return CreatePostRequest(ResourceStrings.GetString(381495), 2.0m, Kind.Tertiary, body.ToString(), new object[1] { ownerId });
        }

        internal static ApiRequest GetAll()
        {
            return CreateRequest(ResourceStrings.GetString(381252), ResourceStrings.GetString(381530), 1.0m, Kind.Tertiary);
        }

        private static ApiRequest CreateRequest(string method, string path, decimal apiVersion, Kind token, params object[] parameters)
        {
            // Trim removes slashes from both ends only, so "/a/b/" becomes "a/b".
            path = path.Trim('/');
            var request = new ApiRequest
            {
                ActionPath = path,
                Parameters = parameters.Select(p => p.ToString()).ToArray(),
                Method = method,
                ApiVersion = apiVersion,
                UseToken = token
            };
            // Headers.Add throws if the key already exists; the constructor's empty dictionary
            // lets these first adds succeed.
            request.Headers.Add(ResourceStrings.GetString(381557), ResourceStrings.GetString(381586));
            if (DisableBlobCDN)
            {
                request.Headers.Add(ResourceStrings.GetString(381599), ResourceStrings.GetString(43001));
            }
            return request;
        }

        private static ApiRequest CreatePostRequest(string path, decimal apiVersion, Kind token, object postData, params object[] parameters)
        {
            path = path.Trim('/');
            var request = new ApiRequest
            {
                ActionPath = path,
                Parameters = parameters.Select(p => p.ToString()).ToArray(),
                Method = ResourceStrings.GetString(381630),
                PostData = postData,
                ApiVersion = apiVersion,
                UseToken = token
            };
            request.Headers.Add(ResourceStrings.GetString(381557), ResourceStrings.GetString(381586));
            if (DisableBlobCDN)
            {
                request.Headers.Add(ResourceStrings.GetString(381599), ResourceStrings.GetString(43001));
            }
            return request;
        }

        private static void AddRangeHeaders(ApiRequest request, long start, long? end = null)
        {
            // The start offset fills a resource-string template; when an end is given, its digits
            // are appended straight after, so start 100 with end 199 gives the filled template
            // followed by 199.
            string value = string.Format(ResourceStrings.GetString(79491), start);
            if (end.HasValue)
            {
                value += end;
            }
            // The same value goes under two header names, then a third header gets a fixed value;
            // a second call on one request would throw, because Add rejects keys that already
            // exist.
            request.Headers.Add(ResourceStrings.GetString(79512), value);
            request.Headers.Add(ResourceStrings.GetString(79523), value);
            request.Headers.Add(ResourceStrings.GetString(79445), ResourceStrings.GetString(381639));
        }
    }
}
