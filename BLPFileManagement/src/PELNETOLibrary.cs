using System;
using System.Collections.Generic;
using System.Threading;

namespace BLPFileManagement
{
    /// <summary>
    /// The finalizer calls Dispose(false); Dispose() calls Dispose(true) and then suppresses the
    /// finalizer so cleanup runs once. Overrides should end by calling this base to set IsDisposed.
    /// </summary>
    public abstract class PELNETODisposableObject : IDisposable
    {
        #region | Instance Variables \ Properties
        private bool mblnIsDisposed;
        #endregion

        protected PELNETODisposableObject()
        {
        }

        ~PELNETODisposableObject()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Sets the flag on both the explicit and the finalizer path.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            //To detect redundant calls
            //if this class had managed resources as members we would check this to dispose them
            mblnIsDisposed = true;
        }

        public bool IsDisposed
        {
            get { return mblnIsDisposed; }
        }
    }

    /// <summary>
    /// First-in-first-out queue; every Push and Pop holds the one Mutex for the whole update, so
    /// threads are serialized.
    /// </summary>
    public class PELNETOThreadSafeLinkList : PELNETODisposableObject
    {
        #region | Instance Variables \ Properties

            protected Mutex mMutex = new Mutex();
            protected Node mudoHead;
            protected Node mudoTail;

            protected int mintCount; //Integer storing the current number of nodes in the link list(essentially a FIFO queue).
            public int Count
            {
                get
                {
                    return mintCount;
                }
            }

            protected bool mblnDoNotAdd;
            public virtual bool DoNotAdd
            {
                get
                {
                    return mblnDoNotAdd;
                }

                set
                {
                    mblnDoNotAdd = value;
                }
            }

        #endregion

        #region | Node Class

        /// <summary>
        /// Singly linked node; disposing clears Next and Data.
        /// </summary>
        public class Node:PELNETODisposableObject
        {
            #region | Instance Variables \ Properties

            private Node mudoNext;
            public Node Next
            {
                get
                {
                    return mudoNext;
                }

                set
                {
                    mudoNext = value;
                }
            }

            private object mData;
            public Object Data
            {
                get
                {
                    return mData;
                }

                set
                {
                    mData = value;
                }
            }
            #endregion

            public Node()
            {
                mudoNext = null;
                mData = null;
            }

            ~Node()
            {
                Dispose(false);
            }

            protected override void Dispose(bool disposing)
            {
                //To detect redundant calls
                if (disposing == true && this.IsDisposed == false)
                {
                    mudoNext = null;
                    mData = null;
                } // If (disposing)
                base.Dispose(disposing);
            } // Dispose()
        } //PELNETOThreadSafeLinkList.Node

        #endregion

        #region | Base Class Overrides

            /// <summary>
            /// Adds a new object to the end of the queue.
            /// </summary>
            /// <param name="e">The object to be added to the queue.</param>
            public virtual void Push(object e)
            {
                mMutex.WaitOne();
                Node tempNode = new Node();
                tempNode.Data = e;
                // A null tail means the queue is empty; with one element head and tail are the
                // same node.
                if (mudoTail == null)
                {
                    //List is empty.
                    mudoTail = tempNode;
                    mudoHead = tempNode;
                }
                else
                {
                    // Link from the old tail before moving the tail, so the chain from head stays
                    // unbroken.
                    mudoTail.Next = tempNode;
                    mudoTail = tempNode;
                }
                mintCount++; //Increment the number of nodes in the linked list
                mMutex.ReleaseMutex();
            }

            /// <summary>
            /// Pops and returns a Data object off the top of the queue stack.
            /// </summary>
            public virtual Object Pop()
            {
                // Null is returned for an empty queue, so a pushed null cannot be told apart from
                // empty.
                Object retVal = null;
                mMutex.WaitOne();

                Node udoReturnNode = null;

                if (mudoHead != null)
                {
                    udoReturnNode = mudoHead;
                    mudoHead = mudoHead.Next;
                    // Removing the last node also clears the tail; otherwise the next Push would
                    // link onto the detached node and head would stay null.
                    if (mudoHead == null)
                    {
                        mudoTail = null;
                    }
                }
                if (udoReturnNode != null)
                {
                    mintCount--;//Decrement the number of nodes in the linked list
                    // Data is read before Dispose because Dispose sets it to null.
                    retVal = udoReturnNode.Data;
                    udoReturnNode.Dispose();
                }
                mMutex.ReleaseMutex();
                return retVal;
            }

            ~PELNETOThreadSafeLinkList()
            {
                Dispose(false);
            }

            protected override void Dispose(bool disposing)
            {
                //To detect redundant calls
                if (disposing == true && this.IsDisposed == false)
                {
                    try
                    {
                        // The Mutex is closed only on explicit disposal; after that mMutex is
                        // null, so Push and Pop must not be called.
                        if (mMutex != null)
                        {
                            mMutex.Close();
                            mMutex = null;
                        }
                    }
                    catch { }
                } // If (disposing)
                base.Dispose(disposing);
            } // Dispose()

        #endregion

    }

}
