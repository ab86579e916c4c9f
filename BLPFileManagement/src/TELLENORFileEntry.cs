/*
 * Holds one line read from a file, with its text, file name and line number, and shares it among
 * holders through a reference count. Each holder calls AddReference when it takes the entry and
 * DelReference when it is done. The count starts at zero, and once a release leaves it at zero or
 * below, Dispose clears the fields and marks the entry disposed. After that the properties return
 * null or zero.
 */
using System;
using System.Threading;

namespace BLPFileManagement
{
    public class TELLENORFileEntry
    {
        private int mintLineNumber;
        private int mintReferenceCounter;

        private bool mblnIsDisposed;

        #region | Instance Variable \ Property

            string mstrFileName = string.Empty;
            string mstrLineData = string.Empty;

            public string FileName
            {
                get
                {
                    return mstrFileName;
                }

                set
                {
                    mstrFileName = value;
                }
            }

            public string LineData
            {
                get
                {
                    return mstrLineData;
                }

                set
                {
                    mstrLineData = value;
                }
            }

            public int LineNumber
            {
                get
                {
                    return mintLineNumber;
                }

                set
                {
                    mintLineNumber = value;
                }
            }

            public bool IsDisposed
            {
                get
                {
                    return mblnIsDisposed;
                }
            }

        #endregion

        #region | Interface Methods

            public void AddReference()
            {
                AddReference(1);
            }

            /// <summary>
            /// A value of zero or less leaves the count unchanged, and each step is an atomic
            /// increment so concurrent holders don't lose updates.
            /// </summary>
            public void AddReference(int numberOfReferencesToAdd)
            {
                for (; numberOfReferencesToAdd > 0; numberOfReferencesToAdd--)
                {
                    Interlocked.Increment(ref mintReferenceCounter);
                }
            }

            /// <summary>
            /// this method will decrement the reference counter and dispose this object if the reference count is zero or
            /// less
            /// </summary>
            public void DelReference()
            {
                DelReference(1);
            }

            /// <summary>
            /// Example: after AddReference(2), one DelReference() leaves 1 and keeps the entry, and
            /// a second reaches 0 and disposes it. A fresh entry with count 0 is disposed by
            /// DelReference(0), because the loop is skipped but the check below still runs.
            /// </summary>
            public void DelReference(int numberOfReferencesToRemove)
            {
                for (; numberOfReferencesToRemove > 0; numberOfReferencesToRemove--)
                {
                    Interlocked.Decrement(ref mintReferenceCounter);
                }

                // On an entry that is already disposed the count is still decremented, and only
                // the Dispose call is skipped.
                if (IsDisposed == true)
                {
                    //already disposed no need to check reference and dispose again
                    return;
                }

                if (mintReferenceCounter <= 0)
                {
                    Dispose();
                }
            }

            /// <summary>
            /// Call this only before disposal, because Dispose sets the line text to null.
            /// </summary>
            public override string ToString()
            {
                return mstrLineData.Trim();
            }

        #endregion

        #region | PELNETODisposableObject

            protected void Dispose(bool disposing)
            {
                // Passing false changes nothing, and only the first call with true clears the
                // fields and sets the disposed flag.
                if (disposing == true && this.IsDisposed == false)
                {
                    try
                    {
                        mstrFileName = null;
                        mstrLineData = null;
                        mintLineNumber = 0;
                        mblnIsDisposed = true;
                    }
                    catch { }
                }
            }

            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }

        #endregion
    }
}
