/*
 * Result wrappers for server calls. Transaction carries a status code and a log beside its result,
 * and IsSuccess treats only 200 as success. Calls can nest one Transaction inside another, which
 * is why AppEnvironment checks appInfo.Result.IsSuccess() as well. A Dictionary Foreach helper and
 * the SMC_Response shape sit alongside.
 */
using System.Collections.Generic;

namespace Velnobex.Clases
{
    public class Transaction<T>
    {
        public T Result { get; set; }
        public int StatusCode { get; set; }
        public string Log { get; set; }
        public int TipoPromo { get; set; }
    }

    public static class TransactionExtension
    {
        /// <summary>
        /// Analisiza si la transaccion fue exitosa
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="transaction"></param>
        /// <returns></returns>
        public static bool IsSuccess<T>(this Transaction<T> transaction) => transaction.StatusCode == 200;

        /// <summary>
        /// Passes a running index that starts at 0, so two entries give calls with 0 and 1. A null
        /// dictionary or a null action leads to no calls.
        /// </summary>
        public static void Foreach<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, System.Action<int, TKey, TValue> action)
        {
            if (dictionary == null) return;

            int index = -1;
            foreach (var kvp in dictionary)
            {
                if (action != null)
                    action(++index, kvp.Key, kvp.Value);
            }
        }
    }


    public class SMC_Response<T>
    {
        public T response { get; set; }
        public int? statusCode { get; set; }
        public string error { get; set; }
    }


}
