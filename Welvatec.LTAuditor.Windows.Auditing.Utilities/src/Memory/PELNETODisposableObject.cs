using System;

namespace Welvatec.LTAuditor.Windows.Auditing.Utilities.Memory
{
    /// <summary>
    /// Provides a base implementation of the IDisposable interface.
    /// </summary>
    public abstract class PELNETODisposableObject : IDisposable
    {
        #region Required to force WCF proxy generation


        #endregion

        #region Constants


        #endregion

        #region Member Variables


        /// <summary>
        /// Holds if the object was disposed.
        /// </summary>
        bool mblnIsDisposed;

        #endregion

        #region Destructors
        /// <summary>
        /// Destructor.
        /// </summary>
        ~PELNETODisposableObject()
        {
            // Runs only if Dispose() was never called, because Dispose() suppresses finalization.
            // Passing false tells overrides to release only unmanaged resources, since other
            // managed objects may already be finalized.
            Dispose(false);
        }
        #endregion

        #region Disposal of Child References

        /// <summary>
        /// Disposes of the references contained in the object.
        /// </summary>
        /// <param name="disposing">If true, release the managed resource, otherwise only unmanaged resources will be released.</param>
        protected virtual void Dispose(bool disposing)
        {
            //Allow derived classes to override this method to filfil their own disposal requirement. They should call the base class version then.

            mblnIsDisposed = true;
        }
        #endregion

        #region Interface: IDisposable

        /// <summary>
        /// Disposes of this object.
        /// </summary>
        public void Dispose()
        {
            //Ensure the most derived version of Dispose is called.
            Dispose(true);

            //Stops the CLR from calling Finalize on this object as it has already been cleaned up.
            GC.SuppressFinalize(this);
        }
        #endregion

        #region Properties


        /// <summary>
        /// Gets if the object has been disposed.
        /// </summary>
        public bool IsDisposed
        {
            get
            {
                // This becomes true only when the base Dispose(bool) runs, so an override that
                // skips the base call leaves it false.
                return mblnIsDisposed;
            }
        }

        #endregion

        #region Constructors


        #endregion

        #region Functions


        #endregion

        #region Function Handlers


        #endregion

    }
}
