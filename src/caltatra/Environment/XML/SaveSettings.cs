/*
 * Keeps named settings in memory as two lists matched by position and writes them as one child
 * element per name under a Settings root. It reads such a file back into the same lists, which the
 * typed getters then use. The Add methods either append names or replace both lists, and a value
 * can be placed by name once its name exists. Loads clear both lists first, and the list getters
 * return the live lists rather than copies.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Xml;
using caltatra.Environment;

namespace caltatra.Environment.XML
{
    /// <summary>
    /// Holds settings as two lists, names and values, matched by position. They are saved to and
    /// loaded from Settings.xml in the CALTATRA\&lt;application name&gt; folder under the roaming
    /// application data folder.
    /// </summary>
    public class SaveSettings
    {
        private struct Constants { public const string FILENAME = "Settings.xml" ;}

        /// <summary>
        /// ParamNames[i] names ParamValues[i]. The two lists may differ in length, and saving uses
        /// only the positions both of them have.
        /// </summary>
        private List<string> ParamNames;
        private List<object> ParamValues;

        public SaveSettings()
        {
            ParamNames = new List<string>();
            ParamValues = new List<object>();
        }

        /// <summary>
        /// Appends without checking for duplicates; when a name is repeated, lookups by name find
        /// its first position.
        /// </summary>
        public void AddSettingsParameterNames(string[] _ParamNames)
        {
            if (this.ParamNames == null)
                this.ParamNames = new List<string>();
            this.ParamNames.AddRange(_ParamNames);
        }

        public void AddSettingsParamterNames(List<string> _ParamNames)
        {
            this.AddSettingsParameterNames(_ParamNames.ToArray());
        }

        public void AddSettingsParameterName(string _ParamName)
        {
            this.AddSettingsParameterNames(new string[] { _ParamName });
        }

        /// <summary>
        /// The value goes in at the position of its name, replacing any value there; names before
        /// it that have no value yet get null. If the name is not in the list, IndexOf gives -1,
        /// the assignment throws, and the catch drops the value without telling the caller.
        /// </summary>
        public void AddSettingsParameterValue(object _ParamValue, string _ParamName)
        {
            if (this.ParamValues == null)
                this.ParamValues = new List<object>();
            try
            {
                int index = this.ParamNames.IndexOf(_ParamName);
                // Pads with null up to the target position, e.g. with three names and no values,
                // setting the third gives [null, null, value].
                while (this.ParamValues.Count <= index)
                    this.ParamValues.Add(null);
                this.ParamValues[index] = _ParamValue;
            }
            catch { }
        }

        /// <summary>
        /// Replaces both lists. Arrays of different lengths are accepted, and only the shorter
        /// length is saved.
        /// </summary>
        public void AddSettingsParameter(string[] _ParamName, object[] _ParamValue)
        {
            if (this.ParamNames == null)
                this.ParamNames = new List<string>();
            else this.ParamNames.Clear();
            if (this.ParamValues == null)
                this.ParamValues = new List<object>();
            else this.ParamValues.Clear();

            this.ParamNames.AddRange(_ParamName);
            this.ParamValues.AddRange(_ParamValue);
        }

        public void AddSettingsParameter(List<string> _ParamName, List<object> _ParamValue)
        {
            this.AddSettingsParameter(_ParamName.ToArray(), _ParamValue.ToArray());
        }

        public bool SaveSettingsToXML(string _ApplicationName)
        {
            XmlDocument doc = new XmlDocument();
            XmlNode Root;
            bool ok = true;
            Root = doc.CreateElement("Settings");
            doc.AppendChild(Root);
            // Each name becomes an element tag. A name that is not a valid XML name, such as one
            // with a space or one starting with a digit, makes CreateElement throw; the loop
            // carries on, but the file is then not written.
            for (int i = 0; i < this.GetLengtofItems(this.ParamNames, this.ParamValues); i++)
            {
                try
                {
                    XmlNode checkNode = Root.AppendChild(doc.CreateElement(this.ParamNames[i]));
                    // Convert.ToString writes null as an empty string and formats numbers with the
                    // current culture.
                    checkNode.InnerText = Convert.ToString(this.ParamValues[i]);
                }
                catch
                {
                    ok = false;
                }
            }
            
            if (!ok)
                return false;

            try
            {
                // The file sits at <ApplicationData>\CALTATRA\<_ApplicationName>\Settings.xml. The
                // folder is created when missing, and an older file is deleted before the new one
                // is saved.
                string Foldername = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + "\\CALTATRA\\" + _ApplicationName;
                if (!Directory.Exists(Foldername))
                    Directory.CreateDirectory(Foldername);
                if (File.Exists(Foldername + "\\" + Constants.FILENAME))
                    File.Delete(Foldername + "\\" + Constants.FILENAME);
                doc.Save(Foldername + "\\" + Constants.FILENAME);
            }
            catch
            {
                ok = false;
            }

            return ok;
        }

        public bool LoadSettingsFromXML(string _ApplicationName, ref string[] _ParamNames, ref object[] _ParamValues, ref int _numberOfReadData)
        {
            // Both lists are cleared before anything is read, so a failed load leaves this
            // instance empty rather than holding the previous settings.
            if (this.ParamNames == null)
                this.ParamNames = new List<string>();
            else this.ParamNames.Clear();
            if (this.ParamValues == null)
                this.ParamValues = new List<object>();
            else this.ParamValues.Clear();

            // A missing folder returns false at once; a missing file inside an existing folder
            // makes the reader throw, and that also returns false.
            if (!Directory.Exists(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + "\\CALTATRA\\" + _ApplicationName))
                return false;

            XmlTextReader reader = null;
            try
            {
                reader = new XmlTextReader(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + "\\CALTATRA\\" + _ApplicationName + "\\" + Constants.FILENAME);
                // With no resolver, DTDs and external entities named in the file are not fetched.
                reader.XmlResolver = null;
                // MoveToContent stops on the root element and the first Read moves past it, so
                // Settings itself is never added as a name; elements nested inside children are
                // added in the same flat lists.
                reader.MoveToContent();
                while (reader.Read())
                {
                    // Each element adds its name and an empty value, which its text replaces, so
                    // an element with no text keeps the two lists in step.
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        ParamNames.Add(reader.Name);
                        ParamValues.Add("");
                    }
                    // Only Text nodes fill values, so indentation whitespace between elements is
                    // ignored. Values always come back as strings, whatever type was saved.
                    if (reader.NodeType == XmlNodeType.Text)
                        ParamValues[ParamValues.Count - 1] = reader.Value;
                }
                reader.Close();
            }
            catch
            {
                if (reader != null)
                    reader.Close();
                return false;
            }

            _ParamNames = ParamNames.ToArray();
            _ParamValues = ParamValues.ToArray();
            // This is the count of names, and of values.
            _numberOfReadData = ParamNames.Count;

            return true;
        }

        public bool LoadSettingsFromXML(string _ApplicationName, ref List<string> _ParamNames, ref List<object> _ParamValues, ref int _numberOfReadData)
        {
            object[] tmpValues = null;
            string[] tmpNames = null;
            if (!this.LoadSettingsFromXML(_ApplicationName, ref tmpNames, ref tmpValues, ref _numberOfReadData))
                return false;

            // Appends to the caller's lists without clearing them, so lists reused across loads
            // keep their earlier entries.
            _ParamNames.AddRange(tmpNames);
            _ParamValues.AddRange(tmpValues);

            return true;
        }

        /// <summary>
        /// The results stay only in this instance's lists; the temporary lists and the count are
        /// discarded.
        /// </summary>
        public bool LoadSettingsFromXML(string _ApplicationName)
        {
            List<object> values = new List<object>();
            List<string> names = new List<string>();
            int dummy = 0;
            return this.LoadSettingsFromXML(_ApplicationName, ref names, ref values, ref dummy);

        }

        public List<object> GetSettingsParameterValues()
        {
            if (this.ParamValues == null)
                return new List<object>();
            // Returns the internal list itself, so changes the caller makes to it change this
            // instance.
            return this.ParamValues;
        }

        public List<string> GetSettingsParameterNames()
        {
            if (this.ParamNames == null)
                return new List<string>();
            return this.ParamNames;
        }

        /// <summary>
        /// Uses the first matching name. A missing name, a null or empty value, or text such as
        /// "4.2" all give 0, so 0 cannot tell an absent setting from a stored zero.
        /// </summary>
        public int GetSettingValueAsInteger(string _ParamName)
        {
            if ((this.ParamNames == null) || (this.ParamValues == null))
                return 0;

            for (int i = 0; i < ParamNames.Count; i++)
            {
                if (ParamNames[i] == _ParamName)
                {
                    try
                    {
                        return Convert.ToInt32(ParamValues[i]);
                    }
                    catch
                    {
                        return 0;
                    }
                }
            }

            return 0;
        }

        /// <summary>
        /// An index outside the values list is caught and gives 0.
        /// </summary>
        public int GetSettingValueAsInteger(int _Index)
        {
            if ((this.ParamNames == null) || (this.ParamValues == null))
                return 0;

            try
            {
                return Convert.ToInt32(ParamValues[_Index]);
            }
            catch
            {
                return 0;
            }
            
        }

        /// <summary>
        /// Convert.ToBoolean accepts "True" or "false" in any letter case, which matches what
        /// saving a bool writes. Text such as "1" or "yes" gives false, and so does a missing name.
        /// </summary>
        public bool GetSettingsValueAsBool(string _ParamName)
        {
            if (ParamNames == null || ParamValues == null)
                return false;

            try
            {
                for (int i = 0; i < ParamNames.Count; i++)
                {
                    if (ParamNames[i] == _ParamName)
                    {
                        try
                        {
                            return Convert.ToBoolean(ParamValues[i]);
                        }
                        catch { return false; }
                    }
                }

                return false;
            }
            catch { return false; }
        }

        public bool GetSettingsValueAsBool(int _Index)
        {
            if ((this.ParamNames == null) || (this.ParamValues == null))
                return false;

            try
            {
                return Convert.ToBoolean(ParamValues[_Index]);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Returns the smaller of the two counts, e.g. 3 names and 2 values gives 2.
        /// </summary>
        private int GetLengtofItems(List<string> _stringList, List<object> _objectList)
        {
            if (_stringList.Count == _objectList.Count)
                return _stringList.Count;
            if (_objectList.Count > _stringList.Count)
                return _stringList.Count;

            return _objectList.Count;
        }
    }
}
