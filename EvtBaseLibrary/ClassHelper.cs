/*
 * Reflection and serialization helpers for settings and view models. InitProperties fills
 * properties from DefaultValue attributes. Serialize writes DataContract XML and keeps the
 * previous file as a ".old" backup. DeSerialize tries the main file, then ".old", then
 * ".lastknowngood". A successful load from the main or ".old" file is copied to ".lastknowngood",
 * and if nothing loads a new instance is returned. ViewModelToModel copies same-named public
 * properties in either direction, copying lists so the two objects do not share one list instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Xml;

namespace EvtBaseLibrary
{
    public class ClassHelper
    {
        /// <summary>
        /// Applies DefaultValue attributes; a string default for a non-string property is converted
        /// by enum parsing or a static Parse(string), and a property with neither is left
        /// unchanged. Child objects of a DataContract type get their defaults too; no other
        /// property is read.
        /// </summary>
        public static void InitProperties(object component)
        {
            foreach (PropertyDescriptor item in TypeDescriptor.GetProperties(component))
            {
                DefaultValueAttribute attrib = item.Attributes[typeof(DefaultValueAttribute)] as DefaultValueAttribute;

                if (attrib != null)
                {
                    // A null default, or one already of the property's type, is assigned as is.
                    if (attrib.Value == null || item.PropertyType == attrib.Value.GetType())
                    {
                        item.SetValue(component, attrib.Value);
                    }
                    else if (attrib.Value.GetType() == typeof(string))
                    {
                        object parsedValue = null;
                        if (!item.PropertyType.IsEnum)
                        {
                            // Looks up a public Parse(string); for an int property, a default of
                            // "5" becomes int.Parse("5"), which is 5.
                            MethodInfo parseMethod = item.PropertyType.GetMethod("Parse", new Type[] { typeof(string) });
                            if (parseMethod != null)
                            {
                                parsedValue = parseMethod.Invoke(null, new object[] { attrib.Value });
                            }
                        }
                        else
                        {
                            parsedValue = Enum.Parse(item.PropertyType, (string)attrib.Value);
                        }
                        if (parsedValue != null)
                        {
                            item.SetValue(component, parsedValue);
                        }
                    }
                }
                else if (item.PropertyType.IsClass && item.Attributes[typeof(DataContractAttribute)] is DataContractAttribute)
                {
                    object childObject = item.GetValue(component);
                    if (childObject != null)
                    {
                        // Recursion applies the same rules to the child object's own properties.
                        InitProperties(childObject);
                    }
                }

            }
        }


        /// <summary>
        /// The postfix goes before the extension: C:\x\Settings.xml with ".old" gives
        /// C:\x\Settings.old.xml.
        /// </summary>
        static string FileNameWithPostfix(string filename, string postfix)
        {
            return Path.Combine(
                Path.GetDirectoryName(filename),
                string.Format("{0}{2}{1}", 
                    Path.GetFileNameWithoutExtension(filename),
                    Path.GetExtension(filename),
                    postfix));
        }

        public static void Serialize(string filename, object component)
        {
            if (File.Exists(filename))
            {
                // The current file becomes the ".old" backup and replaces any earlier backup.
                // File.Delete does not throw when the backup is missing, so the first save also
                // works.
                string saveFileName = FileNameWithPostfix(filename, ".old");
                File.Delete(saveFileName);
                File.Move(filename, saveFileName);
            }

            // The serializer is built from the runtime type, so a derived object is written as
            // itself.
            DataContractSerializer serializer = new DataContractSerializer(component.GetType());
            var settings = new XmlWriterSettings { Indent = true };
            using (XmlWriter xmlWriter = XmlWriter.Create(filename, settings))
            {
                serializer.WriteObject(xmlWriter, component);
            }
        }


        /// <summary>
        /// A missing file returns null and leaves error unchanged. A read failure is traced, stored
        /// in error and also returns null.
        /// </summary>
        static object DeSerialize(string filename, Type classType, ref Exception error)
        {
            if (!File.Exists(filename))
            {
                return null;
            }

            try
            {
                var deSerializer = new DataContractSerializer(classType);
                using (XmlReader xmlReader = XmlReader.Create(filename))
                {
                    return deSerializer.ReadObject(xmlReader);
                }
            }
            catch (Exception exception)
            {
                TraceEx.WriteLine("Unable to load class {0} from {1}: {2}", classType.Name, filename, exception.Message);
                error = exception;
                return null;
            }
        }

        public static object DeSerialize(string filename, Type classType)
        {
            Exception error = null;
            var filenameUsed = filename;

            var objectLoaded = DeSerialize(filename, classType, ref error);

            string lastKnownGoodFileName = FileNameWithPostfix(filename, ".lastknowngood");
            // Fallbacks run only after a real read error. A missing main file leaves error null,
            // which skips both backups and goes straight to a new instance.
            if (objectLoaded == null && error != null)
            {
                filenameUsed = FileNameWithPostfix(filename, ".old");
                objectLoaded = DeSerialize(filenameUsed, classType, ref error);
                // If ".old" is missing, error still holds the earlier exception, so the chain goes
                // on to ".lastknowngood".
                if (objectLoaded == null && error != null)
                {
                    filenameUsed = lastKnownGoodFileName;
                    objectLoaded = DeSerialize(filenameUsed, classType, ref error);
                }
            }

            if (objectLoaded == null) 
            {
                // Used when every attempt fails; this needs a parameterless constructor.
                objectLoaded = Activator.CreateInstance(classType);
            }
            else if (lastKnownGoodFileName != filenameUsed)
            {
                // Only a load from the main or ".old" file refreshes the last-known-good copy,
                // overwriting it.
                File.Copy(filenameUsed, lastKnownGoodFileName, true);
            }
            return objectLoaded;
        }

        /// <summary>
        /// This is a shallow copy: arrays are cloned, and other lists are recreated by type and
        /// refilled. Either way the items themselves are shared.
        /// </summary>
        public static IList GetCopyOfList(IList sourceList)
        {
            if (sourceList == null)
            {
                return null;
            }
            if (sourceList is Array)
            {
                return (IList)((Array)sourceList).Clone();
            }
            
            IList copyList = (IList)Activator.CreateInstance(sourceList.GetType());
            foreach (var item in sourceList)
            {
                copyList.Add(item);
            }
            return copyList;
        }

        public static object GetCopyOfPropertyValue(PropertyInfo propertyInfo, object sourceComponent)
        {
            Type propertyType = propertyInfo.PropertyType;
            var sourceValue = propertyInfo.GetValue(sourceComponent);

            // Only list-typed values are copied. Any other value, including a reference object, is
            // passed on as the same instance.
            if (typeof(IList).IsAssignableFrom(propertyType))
            {
                return GetCopyOfList((IList)sourceValue);
            }
            else
            {
                return sourceValue;
            }
        }

        /// <summary>
        /// With load true, values go from model to view model; with load false, they go back. Only
        /// model properties with a public getter and a public setter are considered.
        /// </summary>
        public static void ViewModelToModel(bool load, object model, object viewModel)
        {
            Type viewModelType = viewModel.GetType();

            foreach (PropertyInfo srcInfo in model.GetType().GetProperties())
            {
                if (srcInfo.CanRead && srcInfo.CanWrite && srcInfo.GetGetMethod(true).IsPublic && srcInfo.GetSetMethod(true).IsPublic)
                {
                    // The view model property is matched by name; a model property with no match
                    // is skipped.
                    PropertyInfo destInfo = viewModelType.GetProperty(srcInfo.Name);
                    if (destInfo != null)
                    {
                        if (load)
                        {
                            destInfo.SetValue(viewModel, GetCopyOfPropertyValue(srcInfo, model));
                        }
                        else
                        {
                            srcInfo.SetValue(model, GetCopyOfPropertyValue(destInfo, viewModel));
                        }
                    }
                }
            }
        }
    }
}
