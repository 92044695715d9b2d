/*
 * Pairs a key with a list; both are set once in the constructor and only read afterwards.
 */
namespace Velnobex.Views
{
    public class m<TKey, TList>
    {
        public TKey Key { get; }
        public TList List { get; }

        public m(TKey key, TList list)
        {
            Key = key;
            List = list;
        }
    }
}
