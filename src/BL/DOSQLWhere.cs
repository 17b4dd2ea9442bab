/*
 * Holds one filter condition: a name, a WHERE fragment, an OLE DB type, a value and a number.
 * CSQLWhere.addItem creates and fills each instance.
 */
using System;
using System.Data.OleDb;

namespace DorriVan.BL {
    class DOSQLWhere {
        private string sWhere;
        private string sName;
        private Object tValue;
        private OleDbType dataType;
        private Int32 iNo = 0;

        public Int32 No {
            get { return iNo; }
            set { iNo = value; }
        }

        public string Name {
            get { return sName; }
            // Name and SQLWhere are stored trimmed of surrounding whitespace; ToString returns
            // only the name.
            set { sName = value.Trim(); }
        }

        public string SQLWhere {
            get { return sWhere; }
            set { sWhere = value.Trim(); }
        }

        public Object Value {
            get { return tValue; }
            set { tValue = value; }
        }

        public OleDbType DataType {
            get { return dataType; }
            set { dataType = value; }
        }
        public override string ToString() {
            return sName;
        }
    }
}
