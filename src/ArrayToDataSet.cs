using System;
using System.Data;
using System.Reflection;

public class ArrayToDataSet
{

    /// <summary>
    /// An empty array returns null, not an empty DataSet. Columns come from the first element's
    /// type, so every element must be an instance of that type.
    /// </summary>
    public static DataSet ObjectArrayToDataSet(object[] objArr)
    {
        ///Get the class structure to create the DataSet
        if (objArr.Length == 0) return null;
        DataSet ds = CreateDataSet(objArr[0].GetType());
        ///insert objects to the dataset one by one
        ds = FillDataSet(ds, objArr);
        return ds;
    }

    public static DataSet CreateDataSet(Type t)
    {
        ///create an instance of the DataSet, add one DataTable as its memeber
        DataSet ds = new DataSet();
        DataTable dt = new DataTable();
        ds.Tables.Add(dt);
        ///inspect the type of the object to add columns to the DataTable member
        PropertyInfo[] pInfo = t.GetProperties();

        foreach (PropertyInfo p in pInfo)
        {
            // A DataColumn cannot take a Nullable<T> type, so a type with such a property fails
            // here.
            DataColumn dc = new DataColumn(p.Name, p.PropertyType);
            dt.Columns.Add(dc);
        }

        return ds;

    }

    /// <summary>
    /// Appends rows to the first table only. Column i is filled from the property with the same
    /// name, so columns and values stay aligned by name.
    /// </summary>
    public static DataSet FillDataSet(DataSet ds, object[] objArr)
    {
        /// use this to loop each column in the dataset so we can match prop values to the correct column
        DataColumnCollection dcc = ds.Tables[0].Columns;

        /// use this to invokemember of the object and get prop value
        Type t = objArr[0].GetType();

        /// loop each object in the array
        foreach (object obj in objArr)
        {
            DataRow dr = ds.Tables[0].NewRow();
            for (int i = 0; i < dcc.Count; i++)
            {
                /// column name is the same as property name
                dr[i] = t.InvokeMember(dcc[i].ColumnName,
                       BindingFlags.GetProperty, null, obj, null);
            }
            /// done with this object, fill it to the dataset
            ds.Tables[0].Rows.Add(dr);
        }

        return ds;
    }
}
