/*
 * Totals numeric columns of a WinForms grid or a DataTable and appends a row labelled "[合计]" that
 * holds the totals. Both appending methods call a per-column summing helper that skips null or
 * DBNull cells and converts each remaining value through getValue. For example, a column holding
 * 1.5, DBNull and "2" totals 3.5.
 */
using System;
using System.Data;
using System.Windows.Forms;

namespace DorriVan.CL
{
    static class CFunction
    {
        //汇总表格指定列之和，并添加到表格的最后一行
        //返回最后一行
        public static DataGridViewRow GetDGViewCountRow(DataGridView dgView,int titCol, int []countCols)
        {
            // The row is added before summing, but its cells are still null while each column is
            // summed, so they are skipped and the total covers only the earlier rows.
            int rowIndex = dgView.Rows.Add();
            dgView.Rows[rowIndex].Cells[titCol].Value = "[合计]";
            for (int i = 0; i < countCols.Length; i++)
            {
                dgView.Rows[rowIndex].Cells[countCols[i]].Value = SumDGViewCol(dgView, countCols[i]);
            }
            return dgView.Rows[rowIndex];
        }
        //汇总表格指定列之和，并添加到表格的最后一行
        //返回最后一行
        public static DataTable AddTableCountRow(DataTable tb, int titCol, int[] countCols)
        {
            // The new row is added only after all sums are taken, so it never counts itself; the
            // titCol column must accept a string label.
            DataRow tr= tb.NewRow();
            tr[titCol] = "[合计]";
            for (int i = 0; i < countCols.Length; i++)
            {
                tr[countCols[i]] = SumColumn(tb, countCols[i]);
            }
            tb.Rows.Add(tr);
            return tb;
        }


        //对表格中的一列数据进行统计
        public static Double SumDGViewCol(DataGridView dgView, int index)
        {
            Double sum=0;
            for (int i = 0; i < dgView.Rows.Count; i++)
            {
                // Cells the user never filled hold null, while data-bound cells can hold DBNull;
                // both count as zero.
                if (dgView.Rows[i].Cells[index].Value == null || System.DBNull.Value == dgView.Rows[i].Cells[index].Value)
                    continue;
                sum += getValue(dgView.Rows[i].Cells[index].Value);
            }
            return sum;

        }
        //对数据表中的一列数据进行统计
        public static Double SumColumn(DataTable tb, int col)
        {
            Double sum=0;
            for (int i = 0; i < tb.Rows.Count; i++)
            {
                if (System.DBNull.Value == tb.Rows[i][col])
                    continue;
                sum += getValue(tb.Rows[i][col]);
            }
            return sum;

        }

        //将一个object值转为double
        private static Double getValue(Object o)
        {
            // Strings parse with the current culture and throw on empty text; any other number,
            // such as a boxed int or double, is converted.
            if (o.GetType() == typeof(decimal))
            {
                // Exact type checks are used, so a boxed decimal takes this explicit cast rather
                // than the general conversion.
                return (double)(decimal)o;
            }
            else if (o.GetType() == typeof(String))
            {
                return Double.Parse((string)o);
            }
            else
            return Convert.ToDouble(o);

        }
        
    }
}
