using System;
using System.Collections.Generic;


using System.Xml.Linq;
namespace Routing
{
    /// <summary>
    /// This class keeps values keyed by upper-cased instance ids and persists them in an xml file
    /// </summary>
    class CaseInsensitiveXmlStore
    {
        /// <summary>
        /// _active directory tokens
        /// </summary>
        private Dictionary<string, YearWeek> _activeDirectoryTokens;

        /// <summary>
        /// _file path
        /// </summary>
        private string _filePath;

        /// <summary>
        /// Initializes a new instance of the <see cref="CaseInsensitiveXmlStore" /> class.
        /// </summary>
        /// <param name="rootPath">The root path.</param>
        public CaseInsensitiveXmlStore(string rootPath)
        {
            // The file is read once here; later changes to it on disk are not seen until a new
            // instance is made.
            _filePath = System.IO.Path.Combine(rootPath, FileNames.FLEET_TRACK_TOKENS_FILENAME);
            LoadFile();
        }

        /// <summary>
        /// Gets all instance ids.
        /// </summary>
        /// <value>
        /// All instance ids.
        /// </value>
        public IEnumerable<string> AllInstanceIds
        {
            // Exposes the live key collection; changing the store while enumerating this throws.
            get { return _activeDirectoryTokens.Keys; }
        }

        /// <summary>
        /// Determines whether the store contains the specified instance id.
        /// </summary>
        /// <param name="instanceId">The instance id.</param>
        /// <returns></returns>
        public bool Contains(string instanceId)
        {
            string instKey = KeyFromInstanceId(instanceId);
            return _activeDirectoryTokens.ContainsKey(instKey);
        }

        /// <summary>
        /// Sets the value for the specified instance id.
        /// </summary>
        /// <param name="instanceId">The instance id.</param>
        /// <param name="newtoken">The new value.</param>
        public void Set(string instanceId, YearWeek newtoken)
        {
            string instKey = KeyFromInstanceId(instanceId);

            // Replaces an existing value or adds a new one; a second Set for the same id in
            // another case overwrites the first.
            if (_activeDirectoryTokens.ContainsKey(instKey))
            {
                _activeDirectoryTokens[instKey] = newtoken;
            }
            else
            {
                _activeDirectoryTokens.Add(instKey, newtoken);
            }

            // always save after updating the dictionary
            Save();
        }

        /// <summary>
        /// Returns the value for the specified instanceId
        /// </summary>
        /// <param name="instanceId">The instance id.</param>
        /// <returns>the value, or null if the id is unknown</returns>
        public YearWeek Get(string instanceId)
        {
            string instKey = KeyFromInstanceId(instanceId);

            if (_activeDirectoryTokens.ContainsKey(instKey))
            {
                return _activeDirectoryTokens[instKey];
            }

            // Null marks an unknown id; callers must check before use.
            return null;
        }

        /// <summary>
        /// Removes the specified instance id.
        /// </summary>
        /// <param name="instanceId">The instance id.</param>
        public void Remove(string instanceId)
        {
            string instKey = KeyFromInstanceId(instanceId);

            //NB: no error handling here; won't throw if we can't remove	
            if (_activeDirectoryTokens.ContainsKey(instKey))
            {
                _activeDirectoryTokens.Remove(instKey);
            }

            // always save after updating the dictionary
            Save();
        }

        /// <summary>
        /// Keys from instance id.
        /// </summary>
        /// <param name="instanceId">The instance id.</param>
        /// <returns></returns>
        private string KeyFromInstanceId(string instanceId)
        {
            // Upper-casing makes lookups case-insensitive, so "abc" and "ABC" share one entry.
            // ToUpper uses the current culture, so the same id can map to a different key under
            // another culture.
            return instanceId.ToUpper();
        }

        /// <summary>
        /// Loads the file.
        /// </summary>
        private void LoadFile()
        {
            if (System.IO.File.Exists(_filePath))
            {
                XElement root = XElement.Load(_filePath);
                LoadData(root);
            }
            else
            {
                // With no file yet, an empty one is written at once, so the next load takes the
                // LoadData path.
                _activeDirectoryTokens = new Dictionary<string, YearWeek>();

                // always save after updating the dictionary
                Save();
            }
        }

        /// <summary>
        /// Saves this instance.
        /// </summary>
        private void Save()
        {
            XElement root = SaveData();
            // The whole file is rewritten on every Set or Remove, so each change costs a full
            // write of all entries.
            root.Save(_filePath);
        }

        /// <summary>
        /// Builds the xml for the stored values.
        /// </summary>
        /// <returns></returns>
        private XElement SaveData()
        {
            XElement activeDirectoryTokens = new XElement(SchemaValues.TokensElement);

            foreach (var kvp in _activeDirectoryTokens)
            {
                XElement singleToken = new XElement(SchemaValues.TokenElement);
                singleToken.Add(new XElement(SchemaValues.TokenKeyElement, kvp.Key));
                // The value is written through its text form, which must be what YearWeek.Parse
                // reads back in LoadData.
                singleToken.Add(new XElement(SchemaValues.TokenValueElement, kvp.Value));

                activeDirectoryTokens.Add(singleToken);
            }

            return activeDirectoryTokens;
        }

        /// <summary>
        /// Loads the data.
        /// </summary>
        /// <param name="root">The root.</param>
        private void LoadData(XElement root)
        {
            _activeDirectoryTokens = new Dictionary<string, YearWeek>();

            foreach (var element in root.Elements(SchemaValues.TokenElement))
            {
                // Keys are taken as written in the file and not upper-cased again; a key saved in
                // lower case by other means would never match a lookup. Duplicate keys in the file
                // make Add throw.
                string key = element.Element(SchemaValues.TokenKeyElement).Value;
                // A missing key or value element throws a null reference; a value YearWeek.Parse
                // rejects stops the whole load.
                YearWeek t = YearWeek.Parse(element.Element(SchemaValues.TokenValueElement).Value);
                _activeDirectoryTokens.Add(key, t);
            }
        }
    }
}
