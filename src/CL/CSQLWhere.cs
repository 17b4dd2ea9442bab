/*
 * Collects filter conditions in insertion order and joins their fragments into one WHERE clause;
 * each condition also keeps its name, OLE DB type and value, reachable through getItem and
 * getSize.
 */
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using DorriVan;
using DorriVan.BL;

namespace DorriVan.CL {
    class CSQLWhere {
        private List<DOSQLWhere> arrSqlWhere = null;

        public CSQLWhere() {
            arrSqlWhere = new List<DOSQLWhere>();
        }

        public void addItem(string sName, string sWhere, OleDbType dbType, Object value) {
            DOSQLWhere sql = new DOSQLWhere();
            sql.Name = sName;
            sql.SQLWhere = sWhere;
            sql.DataType = dbType;
            sql.Value = value;
            sql.No = sql.No + 1;

            arrSqlWhere.Add(sql);
        }

        /// <summary>
        /// No conditions give an empty string; "a = ?" and "b = ?" give "WHERE a = ? and b = ?",
        /// joined as given without parentheses.
        /// </summary>
        public string getSqlWhere() {
            DOSQLWhere sql;
            string s = "";
            for (int i = 0; i < arrSqlWhere.Count; ++i) {
                sql = arrSqlWhere[i];

                if (s.Length == 0)
                    s = "WHERE " + sql.SQLWhere;
                else
                    s = s + " and " + sql.SQLWhere;
            }
            return s;
        }

        public DOSQLWhere getItem(int i) {
            return arrSqlWhere[i];
        }

        public int getSize() {
            return arrSqlWhere.Count;
        }

    }
}
