using System.Data;
using System.IO;
using System.Linq;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;

namespace AlviZo.Code
{
    public static class FileToExcel
    {
        /// <summary>
        /// The first sheet of the Excel file (.xls or .xlsx) as a table: its first row gives the column
        /// names, each further non-blank row one row of cell texts as Excel shows them.
        /// </summary>
        public static DataTable ExcelToTable(string filePath)
        {
            DataTable dt = new DataTable();
            IWorkbook workbook;
            using (FileStream stream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            {
                if (Path.GetExtension(filePath).Equals(".xls", System.StringComparison.OrdinalIgnoreCase))
                {
                    workbook = new HSSFWorkbook(stream);
                }
                else
                {
                    workbook = new XSSFWorkbook(stream);
                }
            }
            ISheet sheet = workbook.GetSheetAt(0);
            IRow header = sheet.GetRow(sheet.FirstRowNum);
            DataFormatter formatter = new DataFormatter();
            IFormulaEvaluator evaluator = workbook.GetCreationHelper().CreateFormulaEvaluator();
            int firstCell = header.FirstCellNum;
            int lastCell = header.LastCellNum;
            for (int c = firstCell; c < lastCell; c++)
            {
                dt.Columns.Add(formatter.FormatCellValue(header.GetCell(c), evaluator).Trim());
            }
            for (int r = sheet.FirstRowNum + 1; r <= sheet.LastRowNum; r++)
            {
                IRow row = sheet.GetRow(r);
                if (row == null)
                {
                    continue;
                }
                string[] values = new string[lastCell - firstCell];
                for (int c = firstCell; c < lastCell; c++)
                {
                    values[c - firstCell] = formatter.FormatCellValue(row.GetCell(c), evaluator);
                }
                if (values.All(string.IsNullOrWhiteSpace))
                {
                    continue;
                }
                dt.Rows.Add(values);
            }
            return dt;
        }
    }
}
