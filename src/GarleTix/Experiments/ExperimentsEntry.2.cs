/*
 * Singleton that runs experimental features: Start chooses an action by name and ShutDown does
 * nothing. The only name it recognizes is "ExcelImport", which passes a file path to
 * ExcelImportHelper.
 */
using RestSharp;
using AlleRel.Common;
using AlleRel.Common.Excel;
using AlleRel.Common.Log;
using AlleRel.Common.Threads;
using AlleRel.Database;
using AlleRel.Transaction.Impl;

namespace GarleTix.Experiments
{
    public class ExperimentsEntry
    {
        private static ExperimentsEntry instance;
        /// <summary>
        /// The one instance is created lazily on first access, and the private constructor prevents
        /// any other instance.
        /// </summary>
        public static ExperimentsEntry Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new ExperimentsEntry();
                }

                return instance;
            }
        }
        
        
        private ExperimentsEntry()
        {
        
        }

        //启动 
        public void Start(string name, object paramObj)
        {
            // Any name other than "ExcelImport" falls through with no effect and no error.
            switch (name)
            {
                case "ExcelImport":
                    // paramObj must be a string or null; any other type throws
                    // InvalidCastException here.
                    var fileName = (string)paramObj;
                    ExcelImportHelper.Instance.ImportFromPath(fileName);
                    break;
            } 
        }

        //终止调用
        public void ShutDown()
        {
        }
    }
}
