/*
 * Holds a description and a parameter set. The parameters are stored in a Dictionary but are
 * exposed to XmlSerializer as a RawDictionary under the Parameters element. Reading RawParameters
 * produces a snapshot, and assigning it, as deserialization does, rebuilds the Dictionary. Both
 * public constructors copy the parameters they receive, so the caller keeps no handle on the
 * stored set.
 */
using System;
using System.Collections.Generic;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace ProjectBase.Configuration
{
    /// <summary>
    /// Describes a generic configuration with a description and a set of parameters
    /// </summary>
    [Serializable]
    [XmlRootAttribute("GenericConfiguration", Namespace = "http://www.configuration.example/XMLSchema/Configuration/", IsNullable = false)]
    [XmlTypeAttribute(Namespace = "http://www.configuration.example/XMLSchema/Configuration/")]
    public class GenericConfiguration
    {
        private Dictionary _parameters;

        /// <summary>
        /// The raw parameters list
        /// </summary>
        [XmlElement("Parameters", Form = XmlSchemaForm.Unqualified)]
        public RawDictionary RawParameters
        {
            get
            {
                // Returns a new snapshot on each read; changes made to it are not stored back.
                return _parameters.Raw;
            }
            set
            {
                // A null value makes the Dictionary constructor throw ArgumentNullException.
                _parameters = new Dictionary(value);
            }
        }

        /// <summary>
        /// Description of the configuration
        /// </summary>
        [XmlElement("Description", Form = XmlSchemaForm.Unqualified)]
        public string Description { get; set; }

        /// <summary>
        /// Required for XML Serialization
        /// </summary>
        private GenericConfiguration()
        {
            // Ensures an empty parameter set when the XML being read has no Parameters element.
            _parameters = new Dictionary();
        }

        /// <summary>
        /// Create a new configuration
        /// </summary>
        /// <param name="description">Description of the configuration</param>
        /// <param name="parameters">Parameters of the configuration</param>
        public GenericConfiguration(string description, System.Collections.Generic.Dictionary<string, string> parameters)
        {
            if(description==null)throw new ArgumentNullException("description");
            if (parameters == null) throw new ArgumentNullException("parameters");
            Description = description;
            _parameters = new Dictionary(parameters);
        }

        /// <summary>
        /// Create a new configuration
        /// </summary>
        /// <param name="description">Description of the configuration</param>
        /// <param name="parameters">Parameters of the configuration</param>
        public GenericConfiguration(string description, Dictionary parameters)
        {
            if (description == null) throw new ArgumentNullException("description");
            if (parameters == null) throw new ArgumentNullException("parameters");
            Description = description;
            // Clone yields an independent copy, so later edits to the caller's Dictionary do not
            // reach this configuration.
            _parameters = parameters.Clone() as Dictionary;
        }
        public bool TryGetParameter(String name, out String value)
        {
            if (_parameters == null)
            {
                value = null;
                return false;
            }
            // A null name makes the underlying dictionary throw ArgumentNullException. A missing
            // name returns false with value set to null.
            return _parameters.TryGetValue(name, out value);
        }
        public IEnumerable<KeyValuePair<String, String>> EnumerateParameters()
        {
            // Runs lazily, so nothing is read until the sequence is enumerated. A null parameter
            // set gives an empty sequence.
            if (_parameters != null)
                foreach (var key in _parameters.Keys)
                {
                    String dummy;
                    _parameters.TryGetValue(key, out dummy);
                    yield return new KeyValuePair<string, string>(key, dummy);
                }
        }
        
    }
}
