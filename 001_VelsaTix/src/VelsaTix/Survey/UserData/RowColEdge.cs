/*
 * Abstract serializable holder for three independently settable values of one type: row, column
 * and edge.
 */
namespace VelsaTix.Survey.UserData
{
    using System;
    using System.Runtime.InteropServices;

    [Serializable, ComVisible(false)]
    public abstract class RowColEdge<T> : IRowColEdge<T>
    {
        // Properties
        public T Column { get; set; }

        public T Edge { get; set; }

        public T Row { get; set; }
    }
}
