/*
 * Thrown by PrinterStatus.GetPaperPathInfos when the driver reports no paper-info size.
 */
using System;
namespace EPPlus.Util
{
    [Serializable()]
    class PrinterNotFoundException:Exception
    {
        public PrinterNotFoundException(){}
    }
}
