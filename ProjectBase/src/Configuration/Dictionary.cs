/*
 * Keeps string key/value parameters in a private generic dictionary and exposes them through
 * IDictionary. It converts them to and from the RawDictionary array form for XML and cloning. The
 * Raw property is the bridge between the two forms: reading it builds a new RawDictionary from the
 * backing store, and assigning it rebuilds the backing store. ReadXml and WriteXml both use one
 * shared serializer whose root element is named Raw, so the element WriteXml emits is the one
 * ReadXml looks for.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace ProjectBase.Configuration
{
    [Serializable]
    [XmlRootAttribute("Dictionary", Namespace = "http://www.configuration.example/XMLSchema/Configuration/", IsNullable = false)]
    public class Dictionary : ICloneable, IDictionary<string, string>,IXmlSerializable
    {
        private System.Collections.Generic.Dictionary<String, String> _rawWrapper;

        #region Public Properties

        /// <summary>
        /// The raw parameters list
        /// </summary>
        [XmlElement("Raw", Form = XmlSchemaForm.Unqualified)]
        public RawDictionary Raw
        {
            get
            {
                // Builds a new snapshot on every read, so editing the returned object does not
                // change this dictionary. For {a=1, b=2}, it yields an item array of length 2 in
                // enumeration order.
                return GenerateRaw(_rawWrapper);
            }
            set
            {
                // Replaces all current entries. A null value or a null item array leaves the
                // dictionary empty.
                _rawWrapper = GenerateWrapper(value);
            }
        }

        #endregion

        #region Constructor

        public Dictionary()
        {
            _rawWrapper = new System.Collections.Generic.Dictionary<String, String>();
        }
        public Dictionary(RawDictionary raw)
        {
            if (raw == null) throw new ArgumentNullException("raw");
            _rawWrapper = GenerateWrapper(raw);
        }

        public Dictionary(IDictionary<String, String> items)
        {
            if (items == null) throw new ArgumentNullException("items");
            // Copies the pairs, so later changes to the caller's dictionary are not seen here.
            _rawWrapper = new System.Collections.Generic.Dictionary<String, String>(items);
        }
       

        #endregion

        #region Dictionary<string,string> Functions

        public void Add(string key, string value)
        {
            // Checked first so that a duplicate key raises InvalidOperationException rather than
            // the backing dictionary's ArgumentException.
            if (_rawWrapper.ContainsKey(key)) throw new InvalidOperationException("An item with the provided key already exists in the dictionary.");
            _rawWrapper.Add(key, value);
        }

        public bool ContainsKey(string key)
        {
            return _rawWrapper.ContainsKey(key);
        }

        public bool Remove(string key)
        {
            return _rawWrapper.Remove(key);
        }

        public bool TryGetValue(string key, out string value)
        {
            return _rawWrapper.TryGetValue(key, out value);
        }

        public int Count
        {
            get { return _rawWrapper.Count; }
        }

        public ICollection<string> Values
        {
            get { return _rawWrapper.Values; }
        }

        public ICollection<string> Keys
        {
            get { return _rawWrapper.Keys; }
        }

        public void Clear()
        {
            _rawWrapper.Clear();
        }

        #endregion

        #region ICloneable

        public object Clone()
        {
            // Goes through a Raw snapshot, which gives a new instance with its own backing store
            // holding the same string pairs.
            return new Dictionary(Raw);
        }

        #endregion

        #region this[]

        public String this[String key]
        {
            get { return _rawWrapper[key]; }

            // Unlike Add, the setter overwrites an existing key. The getter throws
            // KeyNotFoundException for a missing key.
            set { _rawWrapper[key] = value; }
        }

        #endregion
        #region IXmlSerializable
        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(System.Xml.XmlReader reader)
        {
            while (reader.Read() && reader.LocalName != "Raw") ;
            // The loop above skips nodes until one has the local name Raw, which is the root name
            // the shared serializer expects. Deserializing then replaces all entries through the
            // Raw setter.
            Raw = (RawDictionary)_xmlSerializer.Value.Deserialize(reader);
            reader.ReadEndElement();
        }

        public void WriteXml(System.Xml.XmlWriter writer)
        {
            // Writes the snapshot as a Raw element inside the element the calling serializer has
            // already opened for this object.
            _xmlSerializer.Value.Serialize(writer, Raw);
        }
        #endregion

        void ICollection<KeyValuePair<string, string>>.Add(KeyValuePair<string, string> keyValuePair)
        {
            Add(keyValuePair.Key, keyValuePair.Value);
        }

        bool ICollection<KeyValuePair<string, string>>.Contains(KeyValuePair<string, string> keyValuePair)
        {
            return ((ICollection<KeyValuePair<string, String>>)_rawWrapper).Contains(keyValuePair);
        }

        void ICollection<KeyValuePair<string, string>>.CopyTo(KeyValuePair<string, string>[] array, int index)
        {
            ((ICollection<KeyValuePair<string, String>>)_rawWrapper).CopyTo(array, index);
        }

        bool ICollection<KeyValuePair<string, string>>.IsReadOnly
        {
            get { return ((ICollection<KeyValuePair<string, String>>)_rawWrapper).IsReadOnly; }
        }

        bool ICollection<KeyValuePair<string, string>>.Remove(KeyValuePair<string, string> keyValuePair)
        {
            return ((ICollection<KeyValuePair<string, String>>)_rawWrapper).Remove(keyValuePair);
        }

        System.Collections.Generic.IEnumerator<KeyValuePair<string, string>> IEnumerable<KeyValuePair<string, string>>.GetEnumerator()
        {
            return ((ICollection<KeyValuePair<string, String>>)_rawWrapper).GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return ((ICollection<KeyValuePair<string, String>>)_rawWrapper).GetEnumerator();
        }

        #region XML Conversion Functions

        private RawDictionary GenerateRaw(System.Collections.Generic.Dictionary<String, String> wrapper)
        {
            var tempValue = new RawDictionary();
            if (wrapper == null)
            {
                // A null wrapper yields a RawDictionary whose item array is null, while an empty
                // wrapper yields a zero-length array.
                return tempValue;
            }
            var temp = new RawDictionaryItem[wrapper.Count];
            var i = 0;
            foreach (var parameter in wrapper)
            {
                temp[i++] = new RawDictionaryItem { key = parameter.Key, value = parameter.Value };
            }
            tempValue.item = temp;
            return tempValue;
        }

        private System.Collections.Generic.Dictionary<String, String> GenerateWrapper(RawDictionary raw)
        {
            var tempValue = new System.Collections.Generic.Dictionary<String, String>();
            if (raw != null && raw.item != null)
            {
                foreach (var item in raw.item)
                {
                    // Dictionary.Add throws on a repeated key or a null key, so one such item
                    // stops the whole conversion.
                    tempValue.Add(item.key, item.value);
                }
            }
            return tempValue;
        }
        /// <summary>
        /// Created on first use and shared by all instances, so the XmlSerializer is built only
        /// once. Lazy's default mode lets only one thread run the factory.
        /// </summary>
        private static Lazy<XmlSerializer> _xmlSerializer=new Lazy<XmlSerializer>(()=>new XmlSerializer(typeof (RawDictionary),new XmlRootAttribute() {ElementName = "Raw"}));
        #endregion
    }
}
