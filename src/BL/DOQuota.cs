/*
 * Holds one quota record as three plain get/set properties: an id, an invoice type code and a
 * maximum value, with no checks on any of them.
 */
using System.Data.OleDb;

namespace DorriVan.BL
{
    class DOQuota
    {
        private int qid;

        public int Qid
        {
            get { return qid; }
            set { qid = value; }
        }
        private int invType;

        public int InvType
        {
            get { return invType; }
            set { invType = value; }
        }
        private double maxValue;

        public double MaxValue
        {
            get { return maxValue; }
            set { maxValue = value; }
        }


    }



}
