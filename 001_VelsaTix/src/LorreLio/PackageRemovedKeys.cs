using TelneNo;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace LorreLio
{
    /// <summary>
    /// A class representing the dictionary of removed keys id and the associated removed response codes for the parent package.
    /// </summary>
    public class PackageRemovedKeys
    {
        /// <summary>
        /// Holds whole-question exclusions. Only the keys matter, and the stored value is always
        /// true.
        /// </summary>
        private Hashtable m_arrQuestions = new Hashtable();
        /// <summary>
        /// Holds response-level exclusions, mapping each key to semicolon-separated response codes.
        /// The Add methods keep any key in at most one of the two maps.
        /// </summary>
        private Dictionary<string, string> m_arrResponses = new Dictionary<string, string>();

        /// <summary>
        /// Creates an empty PackageRemovedKeys.
        /// </summary>
        public PackageRemovedKeys()
        { }

        /// <summary>
        /// Creates an instance of PackageRemovedKeys containing collection of removed keys and responses associated to the parent package with the given Id.
        /// </summary>
        /// <param name="packageId"></param>
        public PackageRemovedKeys(int packageId)
        {
            string sql = string.Format("SELECT * FROM {0} WHERE {1}={2};", "AV_Package_RemovedItems", "PackageId", packageId);
            var query = QueryFactory.GetQuery();
            IDataReader reader = query.GetReader(sql);

            while (reader.Read())
            {
                string key = reader["RemovedItem"].ToString();
                // A NULL ItemResponses becomes an empty string, so the key loads as a
                // whole-question exclusion.
                string responses = (reader["ItemResponses"] == System.DBNull.Value ? "" : reader["ItemResponses"].ToString());
                Add(key, responses);
            }
            reader.Close();
        }
        
        /// <summary>
        /// Adds a removed key, or a pair removed key#responses to the collection.
        /// </summary>
        /// <param name="value"></param>
        public void Add(string value)
        {
            // Accepts "Q1" or "Q1#a;b". Anything after a second '#' is ignored, so "Q1#a#b" keeps
            // only "a".
            string[] temp = value.Split('#');
            string key = temp[0];
            string responses = (temp.Length > 1 ? temp[1] : "");

            // Any earlier rule for the key is dropped first, so the last Add wins and the key
            // never sits in both maps.
            if (m_arrQuestions.ContainsKey(key))
            {
                m_arrQuestions.Remove(key);
            }
            if (m_arrResponses.ContainsKey(key))
            {
                m_arrResponses.Remove(key);
            }
            if (string.IsNullOrEmpty(responses))
            {
                m_arrQuestions.Add(key, true);
            }
            else
            {
                m_arrResponses.Add(key, responses);
            }
        }

        /// <summary>
        /// Add a key and its removed responses to the collection.
        /// </summary>
        /// <param name="key"></param>
        /// <param name="responses"></param>
        public void Add(string key, string responses)
        {
            if (this.m_arrQuestions.ContainsKey(key))
            {
                this.m_arrQuestions.Remove(key);
            }
            if (this.m_arrResponses.ContainsKey(key))
            {
                m_arrResponses.Remove(key);
            }
            if (string.IsNullOrEmpty(responses))
            {
                m_arrQuestions.Add(key, true);
            }
            else
            {
                m_arrResponses.Add(key, responses);
            }
        }

        /// <summary>
        /// Checks whether a removed key rule exists.
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public bool ContainsKey(string key)
        {
            // Checks both whole-question and response-level exclusions.
            return m_arrQuestions.ContainsKey(key) || m_arrResponses.ContainsKey(key);
        }

        /// <summary>
        /// Checks whether the given key is excluded in this set.
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public bool IsQuestionExcluded(string key)
        {
            return m_arrQuestions.ContainsKey(key);
        }

        /// <summary>
        /// Checks whether the set contains an exclusion rule for the given response coming along with the given question entry code.
        /// </summary>
        /// <param name="key"></param>
        /// <param name="responseEntryCode"></param>
        /// <returns></returns>
        public bool IsResponseExcluded(string key, string responseEntryCode)
        {
            string[] responses = GetExcludedResponses(key);
            return responses.Contains(responseEntryCode);
        }

        /// <summary>
        /// Checks whether the collection is empty.
        /// </summary>
        /// <returns></returns>
        public bool IsEmpty()
        {
            return (m_arrQuestions.Count == 0 && m_arrResponses.Count == 0);
        }

        /// <summary>
        /// Gets an enumerator over the collection of keys of this set.
        /// </summary>
        /// <returns></returns>
        public IEnumerator GetEnumerator()
        {
            // Question keys come first and response keys after them. A copied list is enumerated,
            // so later changes to the maps do not affect an enumeration already in progress.
            List<string> allKeys = new List<string>();
            foreach (string key in m_arrQuestions.Keys)
            {
                allKeys.Add(key);
            }
            foreach (string key in m_arrResponses.Keys)
            {
                allKeys.Add(key);
            }
            return allKeys.GetEnumerator();
        }

        /// <summary>
        /// Gets all the removed responses codes for a given key.
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public string[] GetExcludedResponses(string key)
        {
            if (m_arrResponses.ContainsKey(key))
            {
                string[] responses = m_arrResponses[key].Split(';');
                // An empty stored string splits into a single empty element and is treated as
                // having no responses. Blank codes in the middle, as in "a;;b", are kept.
                if (responses.Length > 0 && (responses.Length != 1 || !string.IsNullOrEmpty(responses[0])))
                {
                    return responses;
                }
            }
            return new string[] { };
        }

        /// <summary>
        /// Clears this package.
        /// </summary>
        public void Clear()
        {
            m_arrQuestions = new Hashtable();
            m_arrResponses = new Dictionary<string, string>();
        }
    }
}
