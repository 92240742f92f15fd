using System;
using System.Xml;
using System.IO;

namespace Reporting
{
    public class ExceptionReport
    {
        private static ExceptionReport _instance;

        public string ReportDirectory { get; set; }

        private ExceptionReport() { }

        /// <summary>
        /// Initialize ExceptionReport and sets ReportDirectory to whatever you provided.
        /// </summary>
        public static void InitExceptionReport(String ReportSaveDirectory)
        {
            // The instance is created only once; later calls keep it and only replace
            // ReportDirectory.
            if(_instance == null)
            {
                _instance = new ExceptionReport();
            }
            _instance.ReportDirectory = ReportSaveDirectory;
        }

        /// <summary>
        /// Gets current instance of ExceptionReporting
        /// </summary>
        public static ExceptionReport GetInstance()
        {
            // This is null until InitExceptionReport has run, so LogException fails before then.
            return _instance;
        }

        /// <summary>
        /// Logs the caught/uncaught exception into the Exception Log file.
        /// If the Report folder or exception file for that day is not found then these are made too.
        /// </summary>
        /// <param name="ApplicationName">Program name this exception is reporting on.</param>
        /// <param name="isUnhandled">Was exception caught or uncaught?</param>
        /// <param name="ex">The exception it self of type Exception</param>
        public static void LogException(string ApplicationName, bool isUnhandled, Exception ex)
        {
            //Check if report folder exists, if not then create
            if(!Directory.Exists(GetInstance().ReportDirectory)) Directory.CreateDirectory(GetInstance().ReportDirectory);

            //Construct path of the exception log file name to memory
            string ExceptionLogPath = GetInstance().ReportDirectory + "\\ExceptionLog-" + DateTime.Now.ToString("dd-MM-yyyy") + ".xml";
            // The log file is named after the current day, so each day starts a fresh document.
            // Every call reloads and rewrites that whole file, so each write gets slower as the
            // day's entries grow.
            XmlDocument XMLDoc = new XmlDocument();
            // With no resolver, loading an existing log does not fetch external DTDs or entities
            // it references.
            XMLDoc.XmlResolver = null;
            XmlNode ExceptionLogRoot, Application, TimeStamp, ExceptionHandling, Exception, Message, Source, StackTrace;

            //Check if the exception report file for that day exists, if not make it
            if (File.Exists(ExceptionLogPath))
            {
                // The existing file must already have a root element, because new entries are
                // appended under DocumentElement.
                XMLDoc.Load(ExceptionLogPath);
            } else
            {
                XmlNode xmlDecl;
                xmlDecl = XMLDoc.CreateXmlDeclaration("1.0", "UTF-8", null);
                XMLDoc.AppendChild(xmlDecl);
                ExceptionLogRoot = XMLDoc.CreateElement("ExceptionLog");
                XMLDoc.AppendChild(ExceptionLogRoot);
            }


            //Create and Add exception log to Exceptionlog file
            ExceptionLogRoot = XMLDoc.DocumentElement; //Root = ExceptionLog

            //Make new XML nodes
            Application = XMLDoc.CreateElement("Application");
            // The application name becomes a text node inside Application, placed before the child
            // elements appended below.
            Application.InnerText = ApplicationName;
            TimeStamp = XMLDoc.CreateElement("TimeStamp");
            // This uses the current culture's date format, unlike the fixed day-month-year pattern
            // in the file name.
            TimeStamp.InnerText = DateTime.Now.ToString();
            ExceptionHandling = XMLDoc.CreateElement("ExceptionHandling");
            if(isUnhandled) ExceptionHandling.InnerText = "UNHANDLED"; else ExceptionHandling.InnerText = "HANDLED";
            Exception = XMLDoc.CreateElement("Exception");
            Exception.InnerText = ex.GetType().FullName;
            Message = XMLDoc.CreateElement("Message");
            Message.InnerText = ex.Message;
            Source = XMLDoc.CreateElement("Source");
            // Source and StackTrace may be null for an exception that was never thrown.
            Source.InnerText = ex.Source;
            StackTrace = XMLDoc.CreateElement("StackTrace");
            StackTrace.InnerText = ex.StackTrace;

            //Append Nodes to parents
            Application.AppendChild(TimeStamp);
            Application.AppendChild(ExceptionHandling);
            Application.AppendChild(Exception);
            Application.AppendChild(Message);
            Application.AppendChild(Source);
            Application.AppendChild(StackTrace);
            ExceptionLogRoot.AppendChild(Application);
            // This rewrites the whole file, including all entries already loaded.
            XMLDoc.Save(ExceptionLogPath); //Save to file
        }

    }
}
