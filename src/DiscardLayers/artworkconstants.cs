/*
 * Shared constants for the artwork services: -1 and 0 as the error and success return codes the
 * data classes use, a process status enum, a fixed user code and file type, and the service id
 * strings. getuniquenumber builds an id from a caller prefix followed by a generated number.
 */
using System;
using System.Data.OleDb;
using Karomi.Util;

namespace DiscardLayers
{
    // constants 
    public class artworkconstants
    {
        //used in all services as status
        public const int STATUS_ERROR = -1;
        public const int STATUS_SUCCESS = 0;
        /// <summary>
        /// These values differ from ServiceConstants for 2 and 3. Here 2 is Processing and 3 is
        /// Processed, while there 2 is Processed and 3 is content processed.
        /// </summary>
        public enum ProcessStatus
        {
            YetToStart = 0,
            Started = 1,
            Processing = 2,
            Processed = 3,
            Error = 4,
        }


        // all other services using this constant for user    
        public const string USER_KID = "001";
        // all other services using this constant for type of file
        public const string FILE_TYPE = "2010";

        // service names 
        public const string SPLIT_COLOR = "001ARTSERVICECOLOR";
        public const string EXTRACT_TEXT = "001ARTSERVICETEXT";
        public const string EXTRACT_IMAGE = "001ARTSERVICEIMAGE";
        public const string EXTRACT_BARCODE = "001ARTSERVICEBARCODE";
        public const string SPLIT_BOUNDINGBOX = "001ARTSERVICEBOUNDINGBOX";
        public const string SPLIT_FONT = "001ARTSERVICEFONT";
        public const string SPLIT_LAYER = "001ARTSERVICELAYER";
        public const string EXTRACT_XMPDATA = "001ARTSERVICEXMPDATA";
        public const string EXTRACT_PNGFILE = "001ARTSERVICEPNGFILE";
        public const string SPLIT_DISCARDLAYERS = "000ARTSERVICEDISCARDLAYER";

        public const string SPLIT_ILLUSTRATORTOPDF = "001ARTSERVICEILLUSTRATORTOPDF";

        public static string getuniquenumber(string str_loggedinid)
        {
            string str_uniquenumberresult = "";
            uniquenumber obj_uniquenumber = new uniquenumber();
            int int_useridlength = str_loggedinid.Length;
            // Asks the generator for 30 minus the prefix length, so the id comes to 30 characters
            // when it returns that many; the prefix "001" requests 27.
            int int_currentlength = (30 - int_useridlength);
            str_uniquenumberresult = str_loggedinid + obj_uniquenumber.GetUniqueNumber(int_currentlength);
            obj_uniquenumber = null;
            return str_uniquenumberresult;
        }


 
    }
}
