/*
 * Integer codes for per-file service status, with 5 and 6 for a missing transaction or file, and
 * for transaction status. The two groups reuse values: 0 means yet to start for a service row but
 * incomplete for a transaction.
 */
using System.Data.OleDb;
using Karomi.Util;

namespace DiscardLayers
{
    // status for services
    public class ServiceConstants
    {
        //atwork_servicestatus file statuses
        public const int SERVICE_YET_TO_START = 0;
        public const int SERVICE_STARTED = 1;
        public const int SERVICE_PROCESSED = 2;
        public const int SERVICE_CONTENTPROCESSED = 3;
        public const int SERVICE_ERROR= 4;

        //atwork_servicestatus file statuses
        public const int SERVICE_ERROR_TRANSACTION_NOT_FOUND = 5;
        public const int SERVICE_ERROR_FILE_NOT_FOUND = 6;

        // atwork transaction staus 
        public const int TRANSACTION_INCOMPLETE = 0;
        public const int TRANSACTION_COMPLETE = 1;
        public const int TRANSACTION_ERROR = 2;

    }


}
