using System.Collections.Generic;

namespace TelteLor.Expansion
{
    public static class ListExpansion
    {
        /// <summary>
        /// 随机获取一个元素
        /// </summary>
        public static T GetRandomOne<T>(this List<T> list)
        {
            return list[Mathf.RandomRange(0, list.Count)];
        }

        /// <summary>
        /// 随机获取一个元素并从列表中移除
        /// </summary>
        public static T GetRandomOneAndRemove<T>(this List<T> list)
        {
            var index = Mathf.RandomRange(0, list.Count);
            var item = list[index];
            list.RemoveAt(index);
            return item;
        }
    }
}
