using System;
using System.Xml;
using System.Xml.Serialization;
using System.IO;


namespace caltatra.Environment.XML
{
    /// <summary>
    /// Wraps XmlSerializer. A failure returns false and puts the exception message in errorMessage
    /// instead of throwing.
    /// </summary>
    public static class lorrevexXMLSerializer
    {
        /***********************************************************
        * Function name: SaveToXML
        * Parameters   : string XMLFilePath - location of xml file 
        *                T serializable - class that needs to be serialized           
        * Returns      : bool - true if xml-file was written false if not*       
        * Description  : Serializes given object to xml-file*
        ************************************************************/
        public static bool SaveToXML<T>(string XMLFilePath, T serializable, ref string errorMessage)
        {
            Stream fileStream = null;
            XmlSerializer serializer = null;
            XmlWriter writer = null;
            bool isWritten = false;
            errorMessage = "";
            try
            {
                // Create xml-file with given filename(path)
                serializer = new XmlSerializer(typeof(T));
                // FileMode.Create truncates any existing file before serializing starts. A failed
                // serialize therefore does not keep the old content.
                fileStream = new FileStream(XMLFilePath, FileMode.Create);
                // Writes UTF-16. The XML declaration names that encoding, so the reader detects it
                // on load.
                writer = new XmlTextWriter(fileStream, System.Text.Encoding.Unicode);

                serializer.Serialize(writer, serializable);
                isWritten = true;
            }
            catch (Exception oE)
            {
                errorMessage = oE.Message;
                isWritten = false;
            }
            finally
            {
                if (fileStream != null)
                    fileStream.Close();
            }
            return isWritten;
        }

        /***********************************************************
        * Function name: LoadFromXML
        * Parameters   : string XMLFilePath - location of XMl file 
        *                ref T settings - class that needs to be deserialized
        * Returns      : bool
        * 
        * Description  : Deserializes xml-file to class that needs to be
        *                returned                                  
        ************************************************************/
        public static bool LoadFromXML<T>(string XMLFilePath, ref T settings, ref string errorMessage)
        {
            XmlSerializer serializer = null;
            Stream fileStream = null;
            XmlTextReader oTextReader = null;
            bool isRead = false;

            errorMessage = "";
            try
            {
                serializer = new XmlSerializer(typeof(T));
                // OpenOrCreate creates an empty file when none exists. Deserializing that file
                // fails, so the call returns false. Read access is all a load needs.
                fileStream = new FileStream(XMLFilePath, FileMode.OpenOrCreate, FileAccess.Read);
                oTextReader = new XmlTextReader(fileStream);
                // A null resolver stops the reader from fetching external DTDs or entities.
                oTextReader.XmlResolver = null;

                // settings is assigned only after a successful deserialize. On failure the
                // caller's value stays as it was.
                settings = (T)serializer.Deserialize(oTextReader);

                isRead = true;
            }
            catch (Exception oE)
            {
                isRead = false;
                errorMessage = oE.Message;                
            }
            finally
            {
                if (fileStream != null)
                    fileStream.Close();
            }

            return isRead;
        }
    }
}
