using System;

namespace MelveZo
{
    /// <summary>
    /// Interface to describe an IException object.
    /// Any new class that introduce the possibility to manage more precisely the concepts of
    /// errors than the one introduces in the DataAccess layer should certainly implements this interface.
    /// The new IExcpetion interface especially aims to handle more rich information if required than
    /// the system.Exception object.
    /// </summary>
	public interface IExceptionnable
    {
        /// <summary>
        /// Keep track of the last exception between the call to the populate method or the save method.
        /// </summary>
        Exception LastException { get; }
	}
}
