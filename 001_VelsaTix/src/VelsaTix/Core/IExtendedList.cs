/*
 * Items that carry a string identifier, and lists that look items up by a unique identifier string
 * and add, remove, insert or update either one item or a TC group.
 */
using System.Runtime.InteropServices;

namespace VelsaTix.Core
{
    public interface IExtendedListItem
    {
        string UniqueIdentifier { get; }
    }

    [ComVisible(false)]
    public interface IExtendedList<T, in TC> : IBasicList<T>
    {
        T GetFromUniqueIdentifier(string uniqueIdentifier);

        bool Update(T item);
        bool Update(TC items);

        void Add(TC items);

        void Remove(TC items);

        void Insert(T targetItem, T itemToInsert);

        void Insert(T targetItem, TC itemsToInsert);

        void Insert(int index, TC items);
    }
}
