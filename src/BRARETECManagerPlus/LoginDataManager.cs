/*
 * Keeps the user's saved logins in one in-memory store, which is loaded from the current user's
 * registry when the shared instance is first requested and written back as a whole by Save. The
 * store holds a list of login entries and the id of the latest one, and LatestLogin looks that id
 * up in the list. Save serializes the store to XML with DataContractSerializer and encrypts it
 * with DPAPI for the current user. Load decrypts it, also accepts unencrypted XML, and falls back
 * to an empty store when the data can't be read. Add and Delete change only memory, so Save must
 * be called before the changes are kept.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Xml;
using Microsoft.Win32;

namespace Garlatix.BRARETECManagerPlus
{
    public class LoginDataManager
    {
        /// <summary>
        /// Serialized whole by DataContractSerializer, so its property names make up the stored XML
        /// shape.
        /// </summary>
        [Serializable]
        public class StoreLoginData
        {
            public string LatestLoginId { get; set; }

            public List<LoginData> LoginDataList { get; set; }

            public StoreLoginData()
            {
                LatestLoginId = null;
                LoginDataList = new List<LoginData>();
            }
        }

        const string REGISTRY_PATH = "Software\\garlatix\\BRARETEC Manager Plus";
        const string REGISTRY_KEY = "LoginData";

        private const string LoginData = "LoginData.xml";

        public List<LoginData> LoginDataList
        {
            get { return _storeLoginData.LoginDataList; }
        }

        public LoginData LatestLogin
        {
            get
            {
                // Returns null when no listed entry's Id equals the stored id, for example after
                // the latest entry has been deleted.
                return _storeLoginData.LoginDataList.FirstOrDefault(login => login.Id == _storeLoginData.LatestLoginId);
            }

            set
            {
                // Only the id is kept, so the getter later returns whichever listed entry has that
                // id.
                _storeLoginData.LatestLoginId = value.Id;
            }
        }

        public static LoginDataManager Instance
        {
            get
            {
                // Created lazily on first access, so the registry is read at that moment and not
                // earlier.
                if (_instance == null)
                {
                    _instance = new LoginDataManager();
                }

                return _instance;
            }
        }

        private static LoginDataManager _instance;

        private StoreLoginData _storeLoginData;

        private LoginDataManager()
        {
            Load();
        }

        private void CreateFile(string filePath)
        {
            // Does nothing when the file already exists; otherwise it creates missing parent
            // directories and an empty file, and any error is printed to the console and
            // swallowed.
            if (File.Exists(filePath) == false)
            {
                try
                {
                    var directoryPath = Path.GetDirectoryName(filePath);
                    if(Directory.Exists(directoryPath) == false)
                    {
                        Directory.CreateDirectory(directoryPath);
                    }

                    File.Create(filePath).Close();
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                }
            }
        }

        public void Save()
        {
            if(_storeLoginData == null)
            {
                return;
            }

            // Opens HKEY_CURRENT_USER in the 64-bit registry view, and Load reads from the same
            // view.
            using (var localKey = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64))
            {
                // CreateSubKey opens the key path, or creates it on first save.
                using (var appKey = localKey.CreateSubKey(REGISTRY_PATH))
                {
                    using (var stream = new MemoryStream())
                    {
                        var serializer = new DataContractSerializer(typeof(StoreLoginData));
                        serializer.WriteObject(stream, _storeLoginData);

                        // The whole store is written as one XML byte blob, encrypted for the
                        // current user, that replaces the previous value.
                        appKey.SetValue(REGISTRY_KEY, ProtectedData.Protect(stream.ToArray(), null, DataProtectionScope.CurrentUser), RegistryValueKind.Binary);
                    }
                }
            }
        }

        private void Load()
        {
            using (var localKey = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64))
            {
                using (var appKey = localKey.OpenSubKey(REGISTRY_PATH))
                {
                    if (appKey != null)
                    {
                        var value = appKey.GetValue(REGISTRY_KEY);
                        if (value != null)
                        {
                            // A value that is not binary is skipped, and Load then ends with an
                            // empty store.
                            var bytes = value as byte[];
                            if (bytes != null)
                            {
                                try
                                {
                                    bytes = ProtectedData.Unprotect(bytes, null, DataProtectionScope.CurrentUser);
                                }
                                catch (CryptographicException)
                                {
                                    // A value saved before encryption is plain XML and is read as it is.
                                }
                                using (var stream = new MemoryStream(bytes))
                                {
                                    try
                                    {
                                        var serializer = new DataContractSerializer(typeof(StoreLoginData));
                                        // The "as" cast gives null if the XML holds some other
                                        // root type, and that also leads to the empty fallback
                                        // below.
                                        _storeLoginData = serializer.ReadObject(stream) as StoreLoginData;
                                    }
                                    catch (SerializationException)
                                    {
                                        _storeLoginData = null;
                                    }
                                    catch (XmlException)
                                    {
                                        _storeLoginData = null;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Every failure path above ends here, so after construction the store is never null
            // and the list is always usable.
            if(_storeLoginData == null)
            {
                _storeLoginData = new StoreLoginData();
            }

        }

        public bool Add(LoginData data, bool force = false)
        {
            // Duplicates are found with the entries' Equals. Example: if an equal entry exists,
            // force=false returns false and leaves the list unchanged, while force=true removes
            // every equal entry and appends the new one at the end.
            if (LoginDataList.Contains(data))
            {
                if (force)
                {
                    LoginDataList.RemoveAll(loginData => loginData.Equals(data));
                }
                else
                {
                    return false;
                }
            }

            LoginDataList.Add(data);
            return true;
        }

        public bool Delete(LoginData data)
        {
            if (LoginDataList.Contains(data) == false)
            {
                return false;
            }

            // List.Remove drops only the first equal entry.
            LoginDataList.Remove(data);
            return true;
        }
    }
}
