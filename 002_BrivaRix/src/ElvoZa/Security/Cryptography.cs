using System;
namespace ElvoZa.Security
{
    /// <summary>
    /// <para>Used to represents an internal piece of code that do the cryptography 
    /// work. So that it can be tested by incapsulating it into a mock</para>
    /// </summary>
    /// <seealso cref="ElvoZa.Security.Cryptography"/>
    internal interface ICryptographyInternal : IDisposable
    {
        /// <summary>
        /// Hash the given value by using the SHA512 algorithm from the given salt
        /// </summary>
        string Hash(string value, string salt);

        /// <summary>
        /// Encrypt the given value by using the specified password and 
        /// the AES algorithm
        /// </summary>
        string Encrypt(string value, string password);

        /// <summary>
        /// Encrypt the given value by using the specified password and 
        /// the given symmetric algorithm
        /// </summary>
        string Encrypt<T>(string value, string password) where T : System.Security.Cryptography.SymmetricAlgorithm, new();

        /// <summary>
        /// Encrypt the given dictionary by encoding it to a query string format,
        /// using the given password and symmetric algorithm
        /// </summary>
        /// <example>
        /// var dict = new Dictionary&lt;string, string&gt;
        /// {
        ///   { "key1", "value1" },
        ///   { "key2", "value2" }
        /// };
        /// string encrypted = EncryptDictionary&lt;PortalRijndaelManaged&gt;(dict, "my password");
        /// IDictionary&lt;string, string&gt; dict2 = DecryptDictionary&lt;PortalRijndaelManaged&gt;(encrypted, "my password");
        /// // dict2 should contain the values from the `dict` dictionary
        /// Assert.AreEqual("value1", dict2["key1"]);
        /// Assert.AreEqual("value2", dict2["key2"]);
        /// </example>
        ///  
        /// <seealso cref="DecryptDictionary"/>
        string EncryptDictionary<T>(System.Collections.Generic.IDictionary<string, string> value, string password) where T : System.Security.Cryptography.SymmetricAlgorithm, new();

        /// <summary>
        /// Encrypt the given dictionary by encoding it to a query string format,
        /// using the given password and AES algorithm
        /// </summary>
        /// <example>
        /// var dict = new Dictionary&lt;string, string&gt;
        /// {
        ///   { "key1", "value1" },
        ///   { "key2", "value2" }
        /// };
        /// string encrypted = EncryptDictionary(dict, "my password");
        /// IDictionary&lt;string, string&gt; dict2 = DecryptDictionary(encrypted, "my password");
        /// // dict2 should contains the same values as in the `dict` dictionnary
        /// Assert.AreEqual("value1", dict2["key1"]);
        /// Assert.AreEqual("value2", dict2["key2"]);
        /// </example>
        ///  
        /// <seealso cref="DecryptDictionary"/>
        string EncryptDictionary(System.Collections.Generic.IDictionary<string, string> value, string password);

        /// <summary>
        /// Decrypt the given value by using the specified password and the AES algorithm
        /// </summary>
        string Decrypt(string value, string password);

        /// <summary>
        /// Decrypt the given value by using the specified password and the given symmetric algorithm
        /// </summary>
        string Decrypt<T>(string value, string password) where T : System.Security.Cryptography.SymmetricAlgorithm, new();

        /// <summary>
        /// Decrypt the given dictionary that was previously encrypted as a query string format
        /// with the `EncryptDictionary` method by using the given password and symmetric algorithm
        /// </summary>
        /// <example>
        /// var dict = new Dictionary&lt;string, string&gt;
        /// {
        ///   { "key1", "value1" },
        ///   { "key2", "value2" }
        /// };
        /// string encrypted = EncryptDictionary&lt;PortalRijndaelManaged&gt;(dict, "my password");
        /// IDictionary&lt;string, string&gt; dict2 = DecryptDictionary&lt;PortalRijndaelManaged&gt;(encrypted, "my password");
        /// // dict2 should contain the values from the `dict` dictionary
        /// Assert.AreEqual("value1", dict2["key1"]);
        /// Assert.AreEqual("value2", dict2["key2"]);
        /// </example>
        ///  
        /// <seealso cref="EncryptDictionary"/>
        System.Collections.Generic.IDictionary<string, string> DecryptDictionary<T>(string value, string password) where T : System.Security.Cryptography.SymmetricAlgorithm, new();

        /// <summary>
        /// Decrypt the given dictionary that was previously encrypted as a query string format
        /// with the `EncryptDictionary` method by using the given password and AES algorithm
        /// </summary>
        /// <example>
        /// var dict = new Dictionary&lt;string, string&gt;
        /// {
        ///   { "key1", "value1" },
        ///   { "key2", "value2" }
        /// };
        /// string encrypted = EncryptDictionary(dict, "my password");
        /// IDictionary&lt;string, string&gt; dict2 = DecryptDictionary(encrypted, "my password");
        /// // dict2 should contains the same values as in the `dict` dictionnary
        /// Assert.AreEqual("value1", dict2["key1"]);
        /// Assert.AreEqual("value2", dict2["key2"]);
        /// </example>
        ///  
        /// <seealso cref="EncryptDictionary"/>
        System.Collections.Generic.IDictionary<string, string> DecryptDictionary(string value, string password);
    }

    /// <summary>
    /// <para>Encapsulate the cryptography API which allows to hash or encrypt string values and
    /// dictionaries.</para>
    /// </summary>
    public static class Cryptography
    {
        /// <summary>
        /// The unique instance of the internal cryptography object to work with
        /// </summary>
        private static ICryptographyInternal _cryptoInstance = new CryptographyInternal();

        /// <summary>
        /// Return the unique instance of the internal cryptography object that is interfacing the
        /// system cryptography API
        /// </summary>
        internal static ICryptographyInternal GetInternalInstance()
        {
            // Returns whatever SetInternalInstance last stored. Until then this is the
            // CryptographyInternal created when the class is initialised.
            return _cryptoInstance;
        }

        /// <summary>
        /// Replace the unique instance of the internal cryptography object the system cryptography 
        /// API interface by the given instance
        /// </summary>
        internal static void SetInternalInstance(ICryptographyInternal cryptoInstance)
        {
            // The replacement applies process-wide to every later call through this class. The
            // caller keeps ownership of the previous instance; it is not disposed here. A null
            // makes every later call throw NullReferenceException.
            _cryptoInstance = cryptoInstance;
        }

        /// <summary>
        /// Hash the given value by using the SHA512 algorithm from the given salt
        /// </summary>
        public static string Hash(string value, string salt)
        {
            // In the default implementation salt and value are joined with no separator. So
            // Hash("bc", "a") and Hash("c", "ab") hash the same bytes.
            return _cryptoInstance.Hash(value, salt);
        }

        /// <summary>
        /// Encrypt the given value by using the specified password and 
        /// the AES algorithm
        /// </summary>
        public static string Encrypt(string value, string password)
        {
            // The default implementation runs Encrypt with AesManaged. The result is Base64 and
            // can be read back only by Decrypt with the same password.
            return _cryptoInstance.Encrypt(value, password);
        }

        /// <summary>
        /// Encrypt the given value by using the specified password and 
        /// the given symmetric algorithm
        /// </summary>
        public static string Encrypt<T>(string value, string password)
            where T : System.Security.Cryptography.SymmetricAlgorithm, new()
        {
            // The key and IV lengths come from T's block size. Decrypt must therefore use the same
            // T, or it returns an empty string.
            return _cryptoInstance.Encrypt<T>(value, password);
        }

        /// <summary>
        /// Encrypt the given dictionary by encoding it to a query string format,
        /// using the given password and symmetric algorithm
        /// </summary>
        /// <example>
        /// var dict = new Dictionary&lt;string, string&gt;
        /// {
        ///   { "key1", "value1" },
        ///   { "key2", "value2" }
        /// };
        /// string encrypted = EncryptDictionary&lt;PortalRijndaelManaged&gt;(dict, "my password");
        /// IDictionary&lt;string, string&gt; dict2 = DecryptDictionary&lt;PortalRijndaelManaged&gt;(encrypted, "my password");
        /// // dict2 should contain the values from the `dict` dictionary
        /// Assert.AreEqual("value1", dict2["key1"]);
        /// Assert.AreEqual("value2", dict2["key2"]);
        /// </example>
        ///  
        /// <seealso cref="DecryptDictionary"/>
        public static string EncryptDictionary<T>(System.Collections.Generic.IDictionary<string, string> value, string password)
            where T : System.Security.Cryptography.SymmetricAlgorithm, new()
        {
            // Keys and values are escaped with Uri.EscapeDataString, so '&' and '=' inside them
            // survive the round trip. For example, {"a b": "x&y"} becomes "a%20b=x%26y". Pairs
            // follow the dictionary's enumeration order.
            return _cryptoInstance.EncryptDictionary<T>(value, password);
        }

        /// <summary>
        /// Encrypt the given dictionary by encoding it to a query string format,
        /// using the given password and AES algorithm
        /// </summary>
        /// <example>
        /// var dict = new Dictionary&lt;string, string&gt;
        /// {
        ///   { "key1", "value1" },
        ///   { "key2", "value2" }
        /// };
        /// string encrypted = EncryptDictionary(dict, "my password");
        /// IDictionary&lt;string, string&gt; dict2 = DecryptDictionary(encrypted, "my password");
        /// // dict2 should contains the same values as in the `dict` dictionnary
        /// Assert.AreEqual("value1", dict2["key1"]);
        /// Assert.AreEqual("value2", dict2["key2"]);
        /// </example>
        ///  
        /// <seealso cref="DecryptDictionary"/>
        public static string EncryptDictionary(System.Collections.Generic.IDictionary<string, string> value, string password)
        {
            // Same encoding as the generic overload, run with AesManaged. An empty dictionary
            // encrypts an empty string.
            return _cryptoInstance.EncryptDictionary(value, password);
        }

        /// <summary>
        /// Decrypt the given value by using the specified password and the AES algorithm
        /// </summary>
        public static string Decrypt(string value, string password)
        {
            // A decryption failure comes back as an empty string, not an exception. Input that is
            // not valid Base64 still throws FormatException.
            return _cryptoInstance.Decrypt(value, password);
        }

        /// <summary>
        /// Decrypt the given value by using the specified password and the given symmetric algorithm
        /// </summary>
        public static string Decrypt<T>(string value, string password)
            where T : System.Security.Cryptography.SymmetricAlgorithm, new()
        {
            // The same T as used for encryption is required, because it fixes the key and IV
            // lengths.
            return _cryptoInstance.Decrypt<T>(value, password);
        }

        /// <summary>
        /// Decrypt the given dictionary that was previously encrypted as a query string format
        /// with the `EncryptDictionary` method by using the given password and symmetric algorithm
        /// </summary>
        /// <example>
        /// var dict = new Dictionary&lt;string, string&gt;
        /// {
        ///   { "key1", "value1" },
        ///   { "key2", "value2" }
        /// };
        /// string encrypted = EncryptDictionary&lt;PortalRijndaelManaged&gt;(dict, "my password");
        /// IDictionary&lt;string, string&gt; dict2 = DecryptDictionary&lt;PortalRijndaelManaged&gt;(encrypted, "my password");
        /// // dict2 should contain the values from the `dict` dictionary
        /// Assert.AreEqual("value1", dict2["key1"]);
        /// Assert.AreEqual("value2", dict2["key2"]);
        /// </example>
        ///  
        /// <seealso cref="EncryptDictionary"/>
        public static System.Collections.Generic.IDictionary<string, string> DecryptDictionary<T>(string value, string password) where T : System.Security.Cryptography.SymmetricAlgorithm, new()
        {
            // Returns null when decryption yields empty or whitespace text, or when any pair does
            // not split into exactly one key and one value. An empty dictionary therefore
            // round-trips to null.
            return _cryptoInstance.DecryptDictionary<T>(value, password);
        }

        /// <summary>
        /// Decrypt the given dictionary that was previously encrypted as a query string format
        /// with the `EncryptDictionary` method by using the given password and AES algorithm
        /// </summary>
        /// <example>
        /// var dict = new Dictionary&lt;string, string&gt;
        /// {
        ///   { "key1", "value1" },
        ///   { "key2", "value2" }
        /// };
        /// string encrypted = EncryptDictionary(dict, "my password");
        /// IDictionary&lt;string, string&gt; dict2 = DecryptDictionary(encrypted, "my password");
        /// // dict2 should contains the same values as in the `dict` dictionnary
        /// Assert.AreEqual("value1", dict2["key1"]);
        /// Assert.AreEqual("value2", dict2["key2"]);
        /// </example>
        ///  
        /// <seealso cref="EncryptDictionary"/>
        public static System.Collections.Generic.IDictionary<string, string> DecryptDictionary(string value, string password)
        {
            // Same rules as the generic overload, run with AesManaged.
            return _cryptoInstance.DecryptDictionary(value, password);
        }

    }
}
