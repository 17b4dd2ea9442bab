/*
 * Reads one worksheet of an .xls or .xlsx file through the ACE OLE DB provider and returns its
 * rows as string arrays. HDR=Yes makes the sheet's first row column headers, so it is never
 * returned. IMEX=1 asks the driver to read mixed-type columns as text. The sheet is chosen by a
 * 1-based index into the provider's table list. Rows before startRow are skipped, and any failure
 * is rethrown as a plain Exception carrying only the inner message.
 */
using System;
using System.Collections.Generic;

using System.Data;
using System.Data.OleDb;

namespace DorriVan.CL
{
    public class ExcelReader
    {
        //从Excel中读取数据
        public static List<string[]> Read(String fileName, int sheetIndex, int startRow)
        {

            List<String[]> excelArray = new List<string[]>();

            //文件的后缀名
            String type = "";

            String connStr = "";

            try
            {
                // "data.xlsx" gives ".xlsx"; a name with no dot makes LastIndexOf return -1, and
                // Substring then throws.
                type = fileName.Substring(fileName.LastIndexOf("."));
            }
            catch (Exception e)
            {
                throw new Exception("文件格式错误:" + e.Message);
            }
            //2007版本
            if (".xls".Equals(type.ToLower()) || ".xlsx".Equals(type.ToLower()))
            {
                // Both extensions use the same ACE provider and Excel 12.0 property string.
                connStr = "Provider=" + providerExcel2007 + ";Data Source=" + fileName + ";Extended Properties='" + excelVersion2007 + ";HDR=Yes;IMEX=1';";
            }
            else
            {
                throw new Exception("非EXCEL文件类型");
            }
            try
            {

                //初始化连接，并打开
                OleDbDataReader dr = null;
                using (OleDbConnection conn = new OleDbConnection(connStr))
                {
                    conn.Open();

                    // The schema query lists only tables, which here are worksheets; sheetIndex 1
                    // takes the first row, and an index beyond the list throws inside the outer
                    // catch.
                    DataTable sheetsName = conn.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, new object[] { null, null, null, "TABLE" });
                    //Sheet名称
                    string firstSheetName = sheetsName.Rows[sheetIndex - 1]["TABLE_NAME"].ToString().Trim();

                    OleDbCommand comm = conn.CreateCommand();
                    // Brackets let sheet names containing "$" or spaces be used as table names.
                    comm.CommandText = "SELECT*FROM[" + firstSheetName + "]";

                    //初始化数据表
                    dr = comm.ExecuteReader();
                    //行号
                    int rowNum = 1;

                    // Each discarded Read moves past one data row, so startRow 3 skips two rows;
                    // startRow 1 or less skips none.
                    try
                    {
                        //跳过数据头
                        for (int i = 0; i < (startRow - 1); i++)
                            dr.Read();
                        while (dr.Read())
                        {
                            // Slot 0 holds a sequence number, so a sheet with 4 columns yields
                            // arrays of length 5.
                            String[] values = new String[dr.FieldCount + 1];
                            // The number counts returned rows from 1, not the row's position in
                            // the sheet.
                            values[0] = System.Convert.ToString(rowNum++);
                            for (int i = 0; i < dr.FieldCount; i++)
                            {
                                // DBNull becomes an empty string, so callers never see null in the
                                // cells.
                                values[i + 1] = System.DBNull.Value.Equals(dr[i]) ? "" : System.Convert.ToString(dr[i]).Trim();
                            }
                            excelArray.Add(values);
                        }

                    }
                    finally
                    {
                        // The reader is disposed before the using block closes the connection.
                        if (dr != null)
                            dr.Dispose();
                    }
                }
            }
            catch (Exception e)
            {
                throw new Exception("读取文件数据失败，错误：" + e.Message);
            }
            return excelArray;

        }
        private static String providerExcel2007 = "Microsoft.ACE.OLEDB.12.0";
        private static String excelVersion2007 = "Excel 12.0";
    }
}
