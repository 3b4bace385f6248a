/*
 * Holds one product count, Num, with no logic of its own.
 */
namespace QuavoTo
{
    public class UserLocalProductData
    {
        /// <summary>
        /// 該当商品IDに対して、作れる商品数を格納します。
        /// すでにUserDataManager.Itemsが持っている個数分を減算したものが、格納されます。
        /// </summary>
        public int Num { get; set; }
    }
}
