/*
 * Holds everything needed to describe one outgoing API call: action path and positional
 * parameters, verb, token kind, headers, query values, an optional if-modified-since time, API
 * version and a body object. The constructor sets the verb to a default resource string and
 * creates empty header and query dictionaries, so builders can add entries at once. Every other
 * member is a plain get/set pair with no checks.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Routing
{
    internal class ApiRequest
    {
        private string actionPath;

        /// <summary>
        /// Positional values for the action path, already turned into strings by the builders; an
        /// empty array when a builder passes none.
        /// </summary>
        private string[] parameters;

        private string method;

        /// <summary>
        /// Which Kind value the call uses; it stays at the enum's default until a builder sets it.
        /// </summary>
        private Kind useToken;

        private Dictionary<string, string> headers;

        /// <summary>
        /// Null means no if-modified-since condition; only some builders set it.
        /// </summary>
        private DateTime? ifModifiedSince;

        private decimal apiVersion;

        /// <summary>
        /// Request body; it stays null unless the request comes from CreatePostRequest, which
        /// stores the batch text here.
        /// </summary>
        private object postData;

        private Dictionary<string, string> queryStringParameters;

        internal ApiRequest()
        {
            // Same resource string the GET-style builders pass as their verb, so a request made
            // with new keeps that verb until it is changed.
            Method = ResourceStrings.GetString(381252);
            QueryStringParameters = new Dictionary<string, string>();
            // Created here so callers can Add headers without a null check; assigning null through
            // the setter removes that guarantee.
            Headers = new Dictionary<string, string>();
        }

        public string ActionPath
        {
            get
            {
                return this.actionPath;
            }
            set
            {
                this.actionPath = value;
            }
        }

        public string[] Parameters
        {
            get
            {
                return this.parameters;
            }
            set
            {
                this.parameters = value;
            }
        }

        public string Method
        {
            get
            {
                return this.method;
            }
            set
            {
                this.method = value;
            }
        }

        public Kind UseToken
        {
            get
            {
                return this.useToken;
            }
            set
            {
                this.useToken = value;
            }
        }

        public Dictionary<string, string> Headers
        {
            get
            {
                return this.headers;
            }
            set
            {
                this.headers = value;
            }
        }

        public DateTime? IfModifiedSince
        {
            get
            {
                return this.ifModifiedSince;
            }
            set
            {
                this.ifModifiedSince = value;
            }
        }

        public decimal ApiVersion
        {
            get
            {
                return this.apiVersion;
            }
            set
            {
                this.apiVersion = value;
            }
        }

        public object PostData
        {
            get
            {
                return this.postData;
            }
            set
            {
                this.postData = value;
            }
        }

        /// <summary>
        /// Builders replace this whole dictionary instead of adding to the one created in the
        /// constructor.
        /// </summary>
        public Dictionary<string, string> QueryStringParameters
        {
            get
            {
                return this.queryStringParameters;
            }
            set
            {
                this.queryStringParameters = value;
            }
        }
    }
}
