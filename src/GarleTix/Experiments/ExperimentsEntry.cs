/*
 * A singleton, created on first use, that starts an experiment chosen by name. Only "ExcelImport"
 * does anything: it passes its parameter to ExcelImportHelper as a file path. ShutDown is empty.
 */
using AlleRel.Common.Excel;

namespace GarleTix.Experiments
{
    public class ExperimentsEntry
    {
        private static ExperimentsEntry instance;

        public static ExperimentsEntry Instance
        {
            get {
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

        public void Start(string name, object paramObj)
        {
            // The name must match exactly, including case, and any other name is ignored. paramObj
            // must be a string or null, or the cast throws InvalidCastException.
            if (name == "ExcelImport")
            { 
                // 导入Excel 至 数据库  
                string path = (string)paramObj;
                ExcelImportHelper.Instance.ImportFromPath(path);
            }
        }


        public void ShutDown()
        { 
            
        }

    }
}
