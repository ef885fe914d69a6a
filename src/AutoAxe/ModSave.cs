/*
 * Keeps a list of integer counters looked up by string key; ApplyChange and SetValue create a
 * missing key on first use, while GetValue reads without creating and returns 0 for an unknown
 * key.
 */
using System.Collections.Generic;

namespace AutoAxe
{
    public sealed class ModSave
    {

        public List<Data> dataList = new List<Data>();


        /// <summary>
        /// Adds a signed delta and floors the result at 0: a counter at 3 given -5 becomes -2, then
        /// 0.
        /// </summary>
        public void ApplyChange(string key, int point)
        {
            Data d = GetData(key);

            d.point += point;
            if (d.point < 0)
            {
                d.point = 0;
            }
        }

        /// <summary>
        /// Linear search; as long as entries are only added here, each key appears once in the
        /// list.
        /// </summary>
        private Data GetData(string key)
        {
            foreach (Data d in dataList)
            {
                if (d.key == key)
                {
                    return d;
                }
            }
            Data newData = new Data(key);

            dataList.Add(newData);

            return newData;
        }

        public int GetValue(string key)
        {
            foreach (Data d in dataList)
            {
                if (d.key == key)
                {
                    return d.point;
                }
            }
            return 0;
        }

        /// <summary>
        /// No floor here, so a negative val is stored as given.
        /// </summary>
        public void SetValue(string key, int val)
        {
            Data d = GetData(key);
            d.point = val;
        }

        public sealed class Data
        {
            public string key { get; set; }
            public int point { get; set; }

            public Data(string key) { this.key = key; }
        }
    }
}
