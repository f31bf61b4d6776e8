using System.Collections.Generic;

namespace Library.Extensions
{
    /// <summary><see cref="KeyValuePair{TKey, TValue}"/> の拡張メソッドを集めたクラス。</summary>
    public static class KeyValuePairExtensions
    {
        /// <summary>キーと値に分解する。foreach (var (key, value) in dictionary) で使用する。</summary>
        /// <typeparam name="TKey">キーの型。</typeparam>
        /// <typeparam name="TValue">値の型。</typeparam>
        /// <param name="pair">分解するキーと値のペア。</param>
        /// <param name="key">キー。</param>
        /// <param name="value">値。</param>
        public static void Deconstruct<TKey, TValue>(this KeyValuePair<TKey, TValue> pair, out TKey key, out TValue value)
        {
            key = pair.Key;
            value = pair.Value;
        }
    }
}
