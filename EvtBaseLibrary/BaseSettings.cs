/*
 * Loads and saves settings objects through ClassHelper serialization, and remembers the file each
 * instance was read from so that a later Save writes back to that file. A single shared default
 * instance is read lazily from DefaultFilePath. It is read using the concrete type the caller
 * passes, so a subclass comes back as itself. Before stored values are applied during
 * deserialization, InitProperties runs, so members the file lacks still get their defaults.
 */
using System;
using System.Runtime.Serialization;
using System.IO;

namespace EvtBaseLibrary
{
    [DataContract]
    public class BaseSettings
    {
        #region Members
        private string _FilePath;
        private static string _DefaultFilePath;
        #endregion

        #region Properties
        public static string DefaultFilePath
        {
            get
            {
                // Computed only on a read while the field is null, so assigning null makes the
                // next read rebuild the path from the user folder.
                if (_DefaultFilePath == null)
                    _DefaultFilePath = Path.Combine(ApplicationHelper.ApplicationUserFolder, "Default.xml");
                return _DefaultFilePath;
            }
            set
            {
                _DefaultFilePath = value;
            }
        }
        #endregion

        #region Serialization
        /// <summary>
        /// Runs before stored values are applied, so any member the file does not contain keeps the
        /// value InitProperties gave it.
        /// </summary>
        [OnDeserializing]
        private void OnDeserializing(StreamingContext context)
        {
            InitProperties();
        }

        protected virtual void InitProperties()
        {
            ClassHelper.InitProperties(this);
        }
        #endregion

        #region Save and Read
        private void Save(string filename)
        {
            ClassHelper.Serialize(filename, this);
        }

        public void Save()
        {
            // An instance that Read did not create has no path, so calling Save on it does
            // nothing.
            if (!string.IsNullOrWhiteSpace(_FilePath))
                Save(_FilePath);
        }

        private static BaseSettings Read(string filename, Type type)
        {
            var setting = ClassHelper.DeSerialize(filename, type) as BaseSettings;
            // Recording the path here is what lets the parameterless Save write back to the same
            // file later.
            setting._FilePath = filename;
            return setting;
        }
        #endregion

        #region Singleton (instance is created from upper hierarchy, otherwise different type between class and subclass does not work
        private static BaseSettings _DefaultInstance;

        protected static BaseSettings GetDefaultInstance(Type type)
        {
            // The type of the first call wins: later calls with another type still get the
            // instance read by that first call.
            if (_DefaultInstance == null)
                _DefaultInstance = Read(DefaultFilePath, type);
            return _DefaultInstance;
        }
        #endregion
    }
}
