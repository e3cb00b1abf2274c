using System;
using System.Data.Common;
using System.Text;
using System.Runtime.Serialization;
using Newtonsoft.Json.Linq;
using System.Security;
using System.Data;
using System.Collections;
using System.Collections.Generic;
using torsatra.Common.Util;
using LitJson;

namespace torsatra.Common.Model
{
    /// <summary>
    /// One key and value pair inside a DataItem. The value starts as an empty string, not null.
    /// </summary>
    [Serializable]
    public class SandData
    {
        /// <summary>
        /// Constructor with deafult parameter
        /// </summary>
        public SandData()
        { 
        }

        private String key = "";
        private Object value = "";
        /// <summary>
        /// Get or set the key of the SandData object
        /// </summary>
        public String Key
        {
            get { return key; }
            set { key = value;}
        }

        /// <summary>
        /// Get or set the value of the SandData object
        /// </summary>
        public Object Value
        {
            get { return value; }
            set { this.value = value; }
        }

        public void SetValue(Object obj)
        {
            this.value = obj;
        }

        /// <summary>
        /// Get value and transform type
        /// </summary>
        /// <typeparam name="T">Target object type</typeparam>
        /// <returns></returns>
        public T GetValue<T>()
        {
            return torsatra.Common.Util.CommonUtil.GetObjTranNull<T>(this.value);
        }
    }

    /// <summary>
    /// An ordered list of pairs with unique keys that ignore case. dataHash maps each lower-cased
    /// key to its entry in dataList, and every change must update both.
    /// </summary>
    [Serializable]
    public class DataItem : ISerializable, IList<SandData>
	{
        /// <summary>
        /// Constructor with deafult parameter
        /// </summary>
        public DataItem()
		{
            
		}

        /// <summary>
        /// Set data by add a SandData object
        /// </summary>
        /// <param name="sData"></param>
        /// <returns></returns>
        public DataItem SetData(SandData sData)
        {
            InsertDataToList(sData);
            return this;
        }

        /// <summary>
        /// set data with input key and value and DataItem
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public DataItem SetData(string key, Object value)
        {
            SandData sData = new SandData();
            sData.Key = key;
            sData.Value = value;
            InsertDataToList(sData);
            return this;
        }

        /// <summary>
        /// Transform key array into an SandData array
        /// </summary>
        /// <param name="key">key array</param>
        /// <param name="objArray">SandData array</param>
        /// <returns></returns>
        static public DataItem GetDataItemByArray(String[] key, Object[] objArray)
        {
            DataItem returnDataItem = new DataItem();
            // objArray must be at least as long as key. A shorter array throws
            // IndexOutOfRangeException.
            for (int i = 0; i < key.Length; i++)
            {
                SandData sData = new SandData();
                sData.Key = key[i];
                sData.Value = objArray[i];
                returnDataItem.SetData(sData);
            }
            return returnDataItem;
        }

        /// <summary>
        /// Tranform DataItem to a Json format string
        /// </summary>
        /// <returns></returns>
        public string ToJson()
        {
            StringBuilder dataItemJson = new StringBuilder();
            JsonWriter jsonWritrer = new JsonWriter(dataItemJson);
            jsonWritrer.WriteObjectStart();
            foreach (SandData sd in DataList)
            {
                jsonWritrer.WritePropertyName(sd.Key);
                // Every value is written as a string, so numbers and booleans come out quoted and
                // null becomes "".
                jsonWritrer.Write(GetObjTranNull<string>(sd.Value));
            }
            jsonWritrer.WriteObjectEnd();
            return dataItemJson.ToString();
        }

        private List<SandData> dataList = new List<SandData>();
        /// <summary>
        /// This table also serves as the lock for every combined change to the list and the hash.
        /// </summary>
        private Hashtable dataHash = Hashtable.Synchronized(new Hashtable());

        #region PublicMethods

        /// <summary>
        /// Get or set DataItem's internal list
        /// </summary>
        public List<SandData> DataList
        {
            get { return dataList; }
            set { dataList= value; }
        }

        /// <summary>
        /// Get data by keyword
        /// </summary>
        /// <typeparam name="T">Object Type</typeparam>
        /// <param name="key">keyword</param>
        /// <returns></returns>
        public T GetValByKey<T>(string key)
        {
            SandData sData=FindDataByKey(key);
            if (sData != null)
            { 
                return GetObjTranNull<T>(sData.Value);
            }
            return GetObjTranNull<T>(default(T));
        }

        /// <summary>
        /// Get value by index
        /// </summary>
        /// <typeparam name="T">target object type</typeparam>
        /// <param name="bIndex">SandData index</param>
        /// <returns></returns>
        public T GetValueByIndex<T>(int bIndex)
        {
            SandData sData = this[bIndex];
            if (sData != null)
            {
                return GetObjTranNull<T>(sData.Value);
            }
            return GetObjTranNull<T>(default(T));
        }

        /// <summary>
        /// Get Object valua by keyword
        /// </summary>
        /// <param name="key">keyword</param>
        /// <returns></returns>
        public object GetObjValueByKey(string key)
        {
            SandData sData = FindDataByKey(key);
            if (sData != null)
            {
                return sData.Value;
            }
            return null;
        }

        /// <summary>
        /// Get value with key
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public string GetStrValueByKey(string key)
        {
            SandData sData = FindDataByKey(key);
            if (sData != null)
            {
                return GetObjTranNull<string>(sData.Value);
            }
            return "";
        }

        /// <summary>
        /// Transform keywords to an array
        /// </summary>
        /// <returns></returns>
        public string[] DataKeyToArray()
        {
            string[] retArray = new string[dataList.Count];
            for (int i = 0; i < dataList.Count; i++)
            {
                SandData sData = dataList[i];
                retArray[i] = sData.Key;
            }
            return retArray;
        }

        /// <summary>
        /// Transform data to an Hashtable
        /// </summary>
        /// <returns></returns>
        public Hashtable DataValueToHashTable()
        {
            Hashtable returnHT = new Hashtable(dataList.Count);
            for (int i = 0; i < dataList.Count; i++)
            {
                SandData sData = dataList[i];
                // Throws ArgumentException when two keys become equal after upper-casing, which
                // can happen with culture-specific casing.
                returnHT.Add(sData.Key.ToUpper(), sData.Value);
            }
            return returnHT;
        }

        /// <summary>
        /// Transform the data to low case Hashtable
        /// </summary>
        /// <returns></returns>
        public Hashtable DataValueToLowHashTable()
        {
            Hashtable returnHT = new Hashtable(dataList.Count);
            for (int i = 0; i < dataList.Count; i++)
            {
                SandData sData = dataList[i];
                returnHT.Add(sData.Key.ToLower(), sData.Value);
            }
            return returnHT;
        }

        /// <summary>
        /// Transform data to an object array
        /// </summary>
        /// <returns></returns>
        public object[] DataValueToArray()
        {
            object[] obj = new object[dataList.Count];
            for (int i = 0; i < dataList.Count; i++)
            {
                SandData sData = dataList[i];
                obj[i] = sData.Value;
            }
            return obj;
        }

        /// <summary>
        /// Trnasform data to specif object list
        /// </summary>
        /// <typeparam name="T">Target object tyep</typeparam>
        /// <returns></returns>
        public IList<T> DataValueToList<T>()
        {
            IList<T> retList = new List<T>();
            for (int i = 0; i < dataList.Count; i++)
            {
                retList.Add(dataList[i].GetValue<T>());
            }
            return retList;
        }

        /// <summary>
        /// Transform data value to string array
        /// </summary>
        /// <returns></returns>
        public string[] DataValueToStrArray()
        {
            String[] retArray = new String[dataList.Count];
            for (int i = 0; i < dataList.Count; i++)
            {
                SandData sData = dataList[i];
                retArray[i] = GetObjTranNull<string>(sData.Value);
            }
            return retArray;
        }

        /// <summary>
        /// Get Key of an object
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public string GetKeyByValue(Object value)
        { 
            for (int i = 0; i < dataList.Count; i++)
            {
                // Null stored values are compared safely. Only the first match is
                // returned.
                if (Object.Equals(this[i].Value, value))
                {
                    return GetObjTranNull<string>(this[i].Key);
                }
            }
            return "";
        }

        #endregion

        #region IList<SandData> Members

        /// <summary>
        /// Get the index of the input SandData object
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public int IndexOf(SandData item)
        {
            return dataList.IndexOf(item);
        }

        /// <summary>
        /// Insert a SandData object into the input position
        /// </summary>
        /// <param name="index"></param>
        /// <param name="item"></param>
        public void Insert(int index, SandData item)
        {
            SandData sD;
            lock (dataHash)
            {
                // Inserting a key that already exists moves it to the new index. Removing the old
                // entry afterwards can shift the new entry down by one.
                sD = (SandData)dataHash[item.Key.ToLower()];
                // Inserting at Count, which would append, is refused. Only existing positions are
                // accepted.
                if (index < dataList.Count)
                {
                    dataList.Insert(index, item);
                    dataHash[item.Key.ToLower()] = item;
                    if (sD != null)
                        dataList.Remove(sD);
                }
                else
                {
                    throw (new Exception("index large then length."));
                }
            }

        }

        /// <summary>
        /// Remove a dataItem at the 'index''
        /// </summary>
        /// <param name="index"></param>
        public void RemoveAt(int index)
        {
            RemoveDataByKey(this[index].Key);
        }

        #endregion

        #region IList<SandData> Members

        SandData IList<SandData>.this[int index]
        {
            get
            {
                return dataList[index];
            }
            set
            {
                SandData sD;
                lock (dataHash)
                {
                    // Replacing with a key already held at another index leaves two list entries
                    // for that key while the hash points only to the new one.
                    sD = dataList[index];
                    dataHash.Remove(sD.Key.ToLower());
                    dataHash[value.Key.ToLower()] = value;
                    dataList[index] = value;
                }
            }
        }

        #endregion

        #region IList<SandData> Members


        /// <summary>
        /// Get an SandData object at the input index
        /// </summary>
        /// <param name="dataIndex"></param>
        /// <returns></returns>
        public SandData this[int dataIndex]
        {
            get
            {
                return dataList[dataIndex];
            }
        }


        /// <summary>
        /// Get SandData object by keyword
        /// </summary>
        /// <param name="key">keyword</param>
        /// <returns></returns>
        public SandData this[string key]
        {
            // FindDataByKey also lower-cases, so the lookup ignores case. A null key throws.
            get { return FindDataByKey(key.ToLower()); }
        }

        #endregion

        #region ICollection<SandData> Members

        /// <summary>
        /// clear data of the DataItem
        /// </summary>
        public void Clear()
        {
            lock (dataHash)
            {
                dataHash.Clear();
                dataList.Clear();
            }
        }

        /// <summary>
        /// Determine whether the list of SandData contains a specific value
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public bool Contains(SandData item)
        {
            return dataList.Contains(item);
        }

        /// <summary>
        /// copy from a SandData array
        /// </summary>
        /// <param name="array"></param>
        /// <param name="arrayIndex"></param>
        public void CopyTo(SandData[] array, int arrayIndex)
        {
            dataList.CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// Removal is by key, so any entry with the same key is removed, even if it is a different
        /// object.
        /// </summary>
        public bool Remove(SandData item)
        {
            if (ContainsKey(item.Key))
            {
                RemoveDataByKey(item.Key);
                return true;
            }
            return false;
        }



        #endregion

        #region ICollection<SandData> Members

        /// <summary>
        /// Get the count of SandData
        /// </summary>
        public int Count
        {
            get { if (dataList != null) return dataList.Count; else return 0; }
        }

        /// <summary>
        /// Determine whether the data is read only
        /// </summary>
        public bool IsReadOnly
        {
            get { return false; }
        }

        /// <summary>
        /// Remove data by keyword
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public bool RemoveDataByKey(string key)
        {
            lock (dataHash)
            {
                SandData sD = (SandData)dataHash[key.ToLower()];
                if (sD != null)
                {
                    dataHash.Remove(key.ToLower());
                    dataList.Remove(sD);

                    return true;
                }
            }
            return false;

        }

        #endregion

        #region SandDataHelper
        /// <summary>
        /// Tranform an object to a give type
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static T GetObjTranNull<T>(object obj)
        {
            try
            {
                // Null and DBNull become "" when T is string. Otherwise DBNull gives default(T),
                // and any failed conversion also gives default(T) instead of throwing.
                if (obj == null || obj == DBNull.Value)
                {
                    if (typeof(T) == typeof(string))
                    {
                        return (T)Convert.ChangeType("", typeof(T));
                    }
                }
                if (obj == DBNull.Value)
                {
                    return default(T);
                }
                // JSON tokens are converted by serializing and then deserializing them into T.
                if (obj is JToken)
                {
                    string strObj = CommonUtil.JsonSerializer(obj);
                    return CommonUtil.JsonDeserialize<T>(strObj);
                }
                return (T)Convert.ChangeType(obj, typeof(T));
            }
            catch (InvalidCastException)
            {
                try
                {
                    if (obj != null)
                    {
                        // When ChangeType cannot convert, a direct cast is tried, which works for
                        // reference types T already matches.
                        return (T)obj;
                    }
                }
                catch (Exception)
                {
                }
            }
            catch (Exception)
            {

            }
            return default(T);
        }

        #endregion


        /// <summary>
        /// Does the keyword exist
        /// </summary>
        /// <param name="key">keyword</param>
        /// <returns></returns>
        public bool ContainsKey(string key)
        {
            // A null key becomes "" here instead of throwing.
            return dataHash.ContainsKey(GetObjTranNull<string>(key).ToLower());
        }

        /// <summary>
        /// Find data by keyword
        /// </summary>
        /// <param name="key">keyword</param>
        /// <returns></returns>
        public SandData FindDataByKey(string key)
        {
            return (SandData)dataHash[key.ToLower()];
        }

        public Dictionary<string, object> ToUpperDict()
        {
            Dictionary<string, object> bDict = new Dictionary<string, object>();
            foreach (SandData sData in dataList)
            {
                // The indexer is used, so keys that collide after upper-casing keep the last value
                // instead of throwing.
                bDict[sData.Key.ToUpper()] = sData.Value;
                 
            }
            return bDict;
        }

        /// <summary>
        /// Insert SandData to the end of the DataItem
        /// </summary>
        /// <param name="sandData"></param>
        public void Add(SandData sandData)
        {
            InsertDataToList(sandData);
        }

        public void AddRange(DataItem vItem)
        {
            foreach (SandData sD in vItem)
            {
                Add(sD);
            }
        }

        /// <summary>
        /// Insert data to list
        /// </summary>
        private void InsertDataToList(SandData sData)
        {
            // The lookup is outside the lock, so another writer can change the entry between this
            // read and the update.
            SandData bSandData = (SandData)dataHash[sData.Key.ToLower()];
            lock (dataHash)
            
            if(bSandData != null)
            {
                // A repeated key replaces the old entry and moves it to the end. For example,
                // setting "A", then "B", then "a" gives the order B, a.
                dataList.Remove(bSandData);
                dataHash[sData.Key.ToLower()] = sData;
                dataList.Add(sData);
                bSandData = null;
            }
            else
            {                        
                dataHash[sData.Key.ToLower()] = sData;
                dataList.Add(sData);
            }
        }

        #region ISerializable

        /// <summary>
        /// Deserialize the datatItem
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        public DataItem(SerializationInfo info, StreamingContext context)
        {
            // Each serialized entry becomes one pair. Restoring goes through SetData, so duplicate
            // keys collapse to the last one.
            SerializationEntry sE;
            IEnumerator iE = info.GetEnumerator();
            while (iE.MoveNext())
            {
                sE = (SerializationEntry)iE.Current;
                SetData(sE.Name, sE.Value);
            }
        }

        #endregion

        /// <summary>
        /// Read row by row from a reader and fill them to the DataItem
        /// </summary>
        /// <param name="odr"></param>
        public void FillByReader(DbDataReader odr)
        {
            int ordinal = odr.FieldCount;
            for (int i = 0; i < ordinal; i++)
            {
                Object obj = odr.GetValue(i);
                // GetValue gives DBNull for SQL NULL, not null, so DBNull is stored unchanged.
                SetData(odr.GetName(i), obj == null ? "" : obj);
            }
        }

        #region IEnumerable<SandData> Members

        public IEnumerator<SandData> GetEnumerator()
        {
            for (int i = 0; i < Count; i++)
                yield return this[i];
        }

        #endregion

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion

        #region ISerializable Members

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            foreach (SandData sD in DataList)
            {
                info.AddValue(sD.Key, sD.Value);
            }
        }

        #endregion

        #region Static methinds

        /// <summary>
        /// Fill the row of a table to a DataItem
        /// </summary>
        /// <param name="dataTable"></param>
        /// <returns></returns>
        public static List<DataItem> FillListForSet(DataTable dataTable)
        {
            // One DataItem is made for each row, with the column names as keys. Columns whose
            // names differ only in case overwrite one another.
            List<DataItem> dataList = new List<DataItem>();
            DataColumnCollection dataColCollection = dataTable.Columns;
            foreach (DataRow dataRow in dataTable.Rows)
            {
                DataItem returnDataItem = new DataItem();
                foreach (DataColumn dataColumn in dataColCollection)
                {

                    Object obj = dataRow[dataColumn];
                    returnDataItem.SetData(dataColumn.ColumnName, obj);
                }
                dataList.Add(returnDataItem);
            }
            return dataList;
        }
        #endregion
    }
}
