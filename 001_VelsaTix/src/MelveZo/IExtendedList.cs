/*
 * Extends IBasicList with lookup by unique identifier, single or batch Update, batch Add and
 * Remove over the collection type C, and Insert relative to a target item or at an index.
 */
using System.Runtime.InteropServices;

namespace MelveZo
{
    [ComVisible(false)]
    public interface IExtendedList<T, C> : IBasicList<T>
    {
        T GetFromUniqueIdentifier(string uniqueIdentifier);
        bool Update(T item);
        bool Update(C Items);
        void Add(C Items);
        void Remove(C Items);
        void Insert(T TargetItem, T ItemToInsert);
        void Insert(T TargetItem, C ItemsToInsert);
        void Insert(int index, C Items);
    }
}
