using Welvatec.LTAuditor.Windows.Auditing.Utilities.FileSystem;
using System;
using System.Collections;
using System.Diagnostics;
using System.Threading;

namespace LannoVia
{
	/// <summary>Implements a fixed length dictionary</summary>
    public class PELNETOFixedLengthDictionary : DictionaryBase
    {
        /// <summary>Indexer for the dictionary</summary>
        public string this[string key]
        {
            get
            {
                return (string)this.Dictionary[key];
            }

            set
            {
                // Keys first stored through the indexer never get a slot, so Add never evicts them
                // and they do not count toward the size limit.
                this.Dictionary[key] = value;
            }
        }

        /// <summary>Returns the keys in the dictionary</summary>
        public ICollection Keys
        {
            get
            {
                return this.Dictionary.Keys;
            }
        }

        /// <summary>Returns the values in the dictionary</summary>
        public ICollection Values
        {
            get
            {
                return this.Dictionary.Values;
            }
        }

        private string[] mstrKeyCache;
        private int mintMaxSize;
        private int mintCurrentCacheLocation;

        /// <summary>
        /// Initializes the dictionary
        /// </summary>
        public PELNETOFixedLengthDictionary(int pintDictionarySize)
        {
            // One slot per allowed entry. The size must be at least 1, since Add always indexes
            // the slot at the current location and a zero-length array throws there.
            this.mstrKeyCache = new string[pintDictionarySize];
            this.mintMaxSize = pintDictionarySize;
            this.mintCurrentCacheLocation = 0;
        }

        /// <summary>Adds a key/value to the dictionary</summary>
        public void Add(string key, string value)
        {
            // A key that is already present throws here, before any slot or entry is touched.
            if (this.Dictionary.Contains(key))
            {
                throw new ArgumentException("An item with the same key has already been added.", "key");
            }

            // Slot entries can point at keys already removed through Remove, so the key is checked
            // before it is dropped from the dictionary.
            if (this.mstrKeyCache[this.mintCurrentCacheLocation] != null && this.Dictionary.Contains(this.mstrKeyCache[this.mintCurrentCacheLocation]))
            {
                this.Dictionary.Remove(this.mstrKeyCache[this.mintCurrentCacheLocation]);
            }

            // The slots form a ring that records keys in insertion order. With size 3, adding a, b
            // and c fills slots 0, 1 and 2 and wraps the location to 0, so adding d drops a.
            this.mstrKeyCache[this.mintCurrentCacheLocation] = key;
            this.mintCurrentCacheLocation++;
            if(this.mintCurrentCacheLocation >= this.mintMaxSize)
            {
                this.mintCurrentCacheLocation = 0;
            }

            this.Dictionary.Add(key, value);
        }

        /// <summary>Determines whether or not a key is in the dictionary</summary>
        public bool Contains(string key)
        {
            return (Dictionary.Contains(key));
        }

        /// <summary>Removes a key from the dictionary</summary>
        public void Remove(string key)
        {
            this.Dictionary.Remove(key);
        }
    }

	/// <summary>Implements a dictionary where the key is a string and the value is a generic object</summary>
    public class PELNETOFixedLengthObjectDictionary : DictionaryBase
    {
        /// <summary>Indexer for the dictionary</summary>
        public object this[string key]
        {
            get
            {
                return this.Dictionary[key];
            }

            set
            {
                // Keys stored through the indexer get no slot and are never evicted by Add.
                this.Dictionary[key] = value;
            }
        }

        /// <summary>Gets the keys contained in the dictionary</summary>
        public ICollection Keys
        {
            get
            {
                return this.Dictionary.Keys;
            }
        }

        /// <summary>Gets the values contained in the dictionary</summary>
        public ICollection Values
        {
            get
            {
                return this.Dictionary.Values;
            }
        }

        private string[] mstrKeyCache;
        private int mintMaxSize;
        private int mintCurrentCacheLocation;

        /// <summary>
        /// Initializes the dictionary
        /// </summary>
        public PELNETOFixedLengthObjectDictionary(int pintDictionarySize)
        {
            // The size must be at least 1, since Add always indexes the slot at the current
            // location.
            this.mstrKeyCache = new string[pintDictionarySize];
            this.mintMaxSize = pintDictionarySize;
            this.mintCurrentCacheLocation = 0;
        }

        /// <summary>Adds a key/value to the dictionary</summary>
        public void Add(string key, object value)
        {
            // A key that is already present throws here, before any slot or entry is touched.
            if (this.Dictionary.Contains(key))
            {
                throw new ArgumentException("An item with the same key has already been added.", "key");
            }

            // Slot entries can point at keys already removed through Remove, so the key is checked
            // before it is dropped from the dictionary.
            if (this.mstrKeyCache[this.mintCurrentCacheLocation] != null && this.Dictionary.Contains(this.mstrKeyCache[this.mintCurrentCacheLocation]))
            {
                this.Dictionary.Remove(this.mstrKeyCache[this.mintCurrentCacheLocation]);
            }

            // With size 2, adding a and b fills slots 0 and 1 and wraps the location to 0, so
            // adding c drops a.
            this.mstrKeyCache[this.mintCurrentCacheLocation] = key;
            this.mintCurrentCacheLocation++;
            if (this.mintCurrentCacheLocation >= this.mintMaxSize)
            {
                this.mintCurrentCacheLocation = 0;
            }

            this.Dictionary.Add(key, value);
        }

        /// <summary>Determines whether or not the key is contained in the dictionary</summary>
        public bool Contains(string key)
        {
            return (Dictionary.Contains(key));
        }

        /// <summary>Removes a key from the dictionary</summary>
        public void Remove(string key)
        {
            this.Dictionary.Remove(key);
        }
    }

	/// <summary>Implements a dictionary of limited size that drops an existing key when the size limit is reached</summary>
    public class PELNETOFixedLengthHashObjectDictionary : DictionaryBase
    {
        /// <summary>Gets or sets a key in the dictionary</summary>
        public object this[string key]
        {
            get
            {
                return this.Dictionary[key];
            }
            set
            {
                // Keys set through the indexer are not added to the tracking table, so they
                // neither count toward the limit nor get evicted.
                this.Dictionary[key] = value;
            }
        }

        /// <summary>Returns the keys in the dictionary</summary>
        public ICollection Keys
        {
            get
            {
                return this.Dictionary.Keys;
            }
        }

        /// <summary>Returns the values in the dictionary</summary>
        public ICollection Values
        {
            get
            {
                return this.Dictionary.Values;
            }
        }

        private Hashtable mhtKeyHashTable = new Hashtable();
        private int mintMaxSize;

        /// <summary>Initializes the dictionary</summary>
        public PELNETOFixedLengthHashObjectDictionary(int pintDictionarySize)
        {
            this.mintMaxSize = pintDictionarySize;
        }

        /// <summary>Adds a key/value to the dictionary</summary>
        public void Add(string key, object value)
        {
            // Eviction happens when the tracking table is full and the key being added is a new
            // one; re-adding a tracked key takes no room.
            if (this.mhtKeyHashTable.Count >= this.mintMaxSize && !this.mhtKeyHashTable.Contains(key))
            {
                string strFirstKey = string.Empty;

                // The key removed is whichever key the Hashtable enumerates first, which follows
                // hash order rather than insertion order.
                IDictionaryEnumerator idiEnum = this.mhtKeyHashTable.GetEnumerator();
                // With a size of 0 the table is empty here, MoveNext returns false and reading Key
                // throws InvalidOperationException, so the size must be at least 1.
                idiEnum.MoveNext();
                strFirstKey = (string)idiEnum.Key;

                this.mhtKeyHashTable.Remove(idiEnum.Key);

                if (this.Dictionary.Contains(strFirstKey))
                {
                    this.Dictionary.Remove(strFirstKey);
                }
            }

            // The tracking table holds each key once, so its Count is the number of tracked keys.
            if (!this.mhtKeyHashTable.Contains(key))
            {
                this.mhtKeyHashTable.Add(key, key);
            }

            // Replacing an existing key goes through Remove then Add, so adding a duplicate key
            // overwrites it instead of throwing.
            if (this.Dictionary.Contains(key))
            {
                this.Dictionary.Remove(key);
            }

            this.Dictionary.Add(key, value);
        }

        /// <summary>Determines whether or not a key is in the dictionary</summary>
        public bool Contains(string key)
        {
            return (Dictionary.Contains(key));
        }

        /// <summary>Removes a key from the dictionary</summary>
        public void Remove(string key)
        {
            // Both tables are kept in step, so a removed key no longer counts toward the size
            // limit.
            if (this.mhtKeyHashTable.Contains(key))
            {
                this.mhtKeyHashTable.Remove(key);
            }

            if (this.Dictionary.Contains(key))
            {
                this.Dictionary.Remove(key);
            }
        }
    }

    /// <summary>Implements a dictionary where the key is a string and the value is a generic object</summary>
    public class PELNETOObjectDictionary : DictionaryBase
    {
        /// <summary>Gets or sets a key in the dictionary</summary>
        public object this[string key]
        {
            get
            {
                return this.Dictionary[key];
            }
            set
            {
                this.Dictionary[key] = value;
            }
        }

        /// <summary>Returns the keys in the dictionary</summary>
        public ICollection Keys
        {
            get
            {
                return this.Dictionary.Keys;
            }
        }

        /// <summary>Returns the values in the dictionary</summary>
        public ICollection Values
        {
            get
            {
                return this.Dictionary.Values;
            }
        }

        /// <summary>Adds a key/value to the dictionary</summary>
        public void Add(string key, object value)
        {
            // Unlike the fixed-length versions this has no size limit, and a duplicate key throws
            // ArgumentException.
            this.Dictionary.Add(key, value);
        }

        /// <summary>Determines whether or not a key is in the dictionary</summary>
        public bool Contains(string key)
        {
            return (Dictionary.Contains(key));
        }

        /// <summary>Removes a key from the dictionary</summary>
        public void Remove(string key)
        {
            this.Dictionary.Remove(key);
        }
    }

	/// <summary>Provides a simple thread safe linked list</summary>
    public class PELNETOThreadSafeLinkList:Welvatec.LTAuditor.Windows.Auditing.Utilities.Memory.PELNETODisposableObject
    {
        /// <summary>Gets the number of items in the list</summary>
        public int Count
        {
            get
            {
                return this.mintCount;
            }
        }

        /// <summary>Class to represent a node in the linked list</summary>
        public class Node:Welvatec.LTAuditor.Windows.Auditing.Utilities.Memory.PELNETODisposableObject
        {
            /// <summary>Gets or sets the next item in the linked list</summary>
            public Node Next
            {
                get
                {
                    return this.mudoNext;
                }
                set
                {
                    this.mudoNext = value;
                }
            }

            /// <summary>Gets or sets the data stored for this node</summary>
            public object Data
            {
                get
                {
                    return this.mData;
                }
                set
                {
                    this.mData = value;
                }
            }

            /// <summary>
            /// Initializes a new instance of the Node class.
            /// </summary>
            public Node()
            {
                this.mudoNext = null ;
                this.mData = null ;
            }

            private Node mudoNext;
            private object mData;

            /// <summary>
            /// Called by the deconstructor of this class to release 
            /// resources when the object is destroyed.
            /// </summary>
            /// <param name="disposing">True if disposing of the object, false if the object is being finalized.</param>
            protected override void Dispose(bool disposing)
            {
                // Only the references are dropped. The data object itself is not disposed, because
                // it is handed back to the caller by Pop.
                if (disposing && !base.IsDisposed)
                {
                    // Dispose of this object's managed resources here.
                    this.mudoNext = null;
                    this.mData = null;
                }

                // Call the base class Dispose method
                base.Dispose(disposing);
            }

            /// <summary>
            /// Destructor
            /// </summary>
            ~ Node()
            {
                Dispose(false);
            }
        }

        /// <summary>Initializes a new instance of the PELNETOThreadSafeLinkList class.</summary>
        public PELNETOThreadSafeLinkList()
        {
        }

        /// <summary>Gets a property indicating whether or not the linked list should start performing data archiving to free up space.</summary>
        public virtual bool DoNotAdd
        {
            get
            {
                return this.mblnDoNotAdd;
            }
            set
            {
                this.mblnDoNotAdd = value;
            }
        }

        /// <summary>Pushes an item onto the end of the linked list.</summary>
        public virtual void Push(object e)
        {
            // Every change to the head, tail and count happens while holding this mutex. A Mutex
            // must be released by the thread that acquired it, so WaitOne and ReleaseMutex stay in
            // the same call.
            this.mMutex.WaitOne();
            Node udoNewNode = new Node();

            udoNewNode.Data = e;

            // A null tail means the list is empty, so the new node becomes both head and tail.
            if (this.mudoTail == null)
            {
                this.mudoTail = udoNewNode;
                this.mudoHead = udoNewNode;
            }
            else
            {
                this.mudoTail.Next = udoNewNode;
                this.mudoTail = udoNewNode;
            }

            this.mintCount++;
            this.mMutex.ReleaseMutex();
        }

        /// <summary>Pops an item off the head of the linked list.</summary>
        public virtual object Pop()
        {
            // On an empty list this stays null, so a pushed null item cannot be told apart from an
            // empty list.
            object objReturnValue = null;
            
            this.mMutex.WaitOne();
            Node udoReturnNode = null;

            if (this.mudoHead != null)
            {
                udoReturnNode = this.mudoHead;
                this.mudoHead = this.mudoHead.Next;
                // Clearing the tail when the last node leaves keeps the empty-list check in Push
                // correct.
                if (this.mudoHead == null)
                {
                    this.mudoTail = null;
                }
            }

            if (udoReturnNode != null)
            {
                this.mintCount--;
                objReturnValue = udoReturnNode.Data;
                // The data is read before the node is disposed, because Dispose clears it.
                udoReturnNode.Dispose();
            }
            this.mMutex.ReleaseMutex();

            return objReturnValue;
        }

        /// <summary>
        /// Called by the deconstructor of this class to release 
        /// resources when the object is destroyed.
        /// </summary>
        /// <param name="disposing">True if disposing of the object, false if the object is 
        /// being finalized.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && !base.IsDisposed)
            {
                try
                {
                    // The mutex is closed only once. After disposal Push and Pop would fail on the
                    // null mutex.
                    if(this.mMutex != null)
                    {
                        this.mMutex.Close();
                        this.mMutex = null;
                    }
                }
                catch (Exception)
                {
                    //We can't really do anything here. Just swallow the exception.
                }
            }

            base.Dispose(disposing);
            
        }

        /// <summary>
        /// Destructor
        /// </summary>
        ~ PELNETOThreadSafeLinkList()
        {
            Dispose(false);
        }

        /// <summary>Placeholder for mutex object.</summary>
        protected Mutex mMutex = new Mutex();
        /// <summary>Pointer to the head of the linked list</summary>
        protected Node mudoHead;
        /// <summary>Pointer to the tail of the linked list</summary>
        protected Node mudoTail;
        /// <summary>Holds the number of items in the list</summary>
        protected int mintCount;
        /// <summary>Boolean value to hold whether or not the linked list should start performing data archiving to free up space.</summary>
        protected bool mblnDoNotAdd;
    }

	/// <summary>Provides a thread safe linked list that integrates with a queue written to the file system.</summary>
    public class PELNETOThreadSafeLinkListEx:PELNETOThreadSafeLinkList
    {
        /// <summary>Gets or sets the name of the subsystem with which this linked list is associated.</summary>
        public string SubsystemName
        {
            get
            {
                return this.mstrSubsystemName;
            }
            set
            {
                this.mstrSubsystemName = value;
            }
        }
        
        /// <summary>Gets a property indicating whether or not the system is currently pushing the items in the linked list to the file system.</summary>
        public bool IsWritingInExcessCollection
        {
            get
            {
                return mudoFileQueue.IsWritingInExcessCollection;
            }
        }

        /// <summary>Instance of the queue that manages pushing data to the file system.</summary>
        private PELNETOThreadSafeFileQueue mudoFileQueue;

        /// <summary>Member variable to hold the name of the subsystem with which this instance of the linked list is associated.</summary>
        private string mstrSubsystemName = string.Empty;

        /// <summary>Initializes a new instance of the PELNETOThreadSafeLinkListEx class</summary>
        public PELNETOThreadSafeLinkListEx(string pstrSubsystemName, AutoResetEvent pareEventToNotifyArm)
        {
            this.mstrSubsystemName = pstrSubsystemName;
            // The file queue is given this list and the notification event when the list is built,
            // so it exists for as long as the list does.
            this.mudoFileQueue = new PELNETOThreadSafeFileQueue(mstrSubsystemName, this, pareEventToNotifyArm);
        }

        /// <summary>
        /// Called by the deconstructor of this class to release 
        /// resources when the object is destroyed.
        /// </summary>
        /// <param name="disposing">True if disposing of the object, false if the object is 
        /// being finalized.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && !base.IsDisposed)
            {
                try
                {
                    if (this.mudoFileQueue != null)
                    {
                        // The file queue is disposed before the base class closes the mutex.
                        this.mudoFileQueue.Dispose();
                    }
                }
                catch (Exception)
                {
                    //We can't really do anything here. Just swallow the exception.
                }
            }

            base.Dispose(disposing);

        }

        /// <summary>
        /// Destructor
        /// </summary>
        ~PELNETOThreadSafeLinkListEx()
        {
            Dispose(false);
        }

        /// <summary>Pushes an item onto the back of the queue.</summary>
        public override void Push(object e)
        {
            ELMLog.Log("PELNETOThreadSafeLinkListEx::Push():Entered the PUSH method.", TraceLevel.Verbose);
            
            // Items pushed here go to the file queue, not straight into this list. PushEx is the
            // path that adds directly to the in-memory list.
            mudoFileQueue.Push(e);

            ELMLog.Log("PELNETOThreadSafeLinkListEx::Push():Exiting the PUSH method.", TraceLevel.Verbose);
        }

        /// <summary>Pushes an item onto the end of the linked list.</summary>
        public void PushEx(object e)
        {
            // This goes straight to the base list and skips the file queue.
            base.Push(e);
        }

        /// <summary>Pops an item off the head of the linked list.</summary>
        public override object Pop()
        {
            ELMLog.Log("PELNETOThreadSafeLinkListEx::Pop():Entered method.", TraceLevel.Verbose);
            // The count is logged before the item is removed, so it includes the item about to be
            // popped.
            ELMLog.Log("PELNETOThreadSafeLinkListEx::Pop(): " + this.mstrSubsystemName + " Subsystem collection count = " + this.Count.ToString(), TraceLevel.Verbose);
            // The file queue is popped first and its result is discarded. The value returned comes
            // from the in-memory list.
            mudoFileQueue.Pop();
            ELMLog.Log("PELNETOThreadSafeLinkListEx::Pop():Exiting method.", TraceLevel.Verbose);
            return base.Pop();
        }

        /// <summary>Instructs the file queue to stop pushing data.</summary>
        public void Stop()
        {
            mudoFileQueue.StopThread();
        }
    }

	/// <summary>Data structure used internally that simulates a semaphore</summary>
    public class PELNETOSemaphore:Welvatec.LTAuditor.Windows.Auditing.Utilities.Memory.PELNETODisposableObject
    {
        /// <summary>Placeholder for our counter</summary>
        private long mlngCount;
        /// <summary>Placeholder for our internal manual event semaphore.</summary>
        private ManualResetEvent mManualEvent = new ManualResetEvent(false);
        /// <summary>Taken while the counter and the event change together, so Set and the waiters
        /// neither lose nor share a signal.</summary>
        private object mobjLock = new object();

        /// <summary>Initializes a new instance of the PELNETOSemaphore class</summary>
        public PELNETOSemaphore()
        {
            //The counter should always start out as zero.
            this.mlngCount = 0;
        }

        /// <summary>Sets the semaphore to allow other intances to call mManualEvent.WaitOne()</summary>
        public bool Set()
        {
            lock (mobjLock)
            {
                //Whenever the semaphore is set, increment the counter.
                this.mlngCount++;
                // The counter is raised before the event is set, so a waiter released by this call
                // already sees the new count.
                return mManualEvent.Set();
            }
        }

        /// <summary>Waits for the semaphore to be released</summary>
        /// <remarks>A word or two of explanation is required.  The ManualResetEvent will actually release on each call to Set(). 
        /// Essentially, sometime in the future, we may make several calls to set.  Howvere, if at that point no thread has called
        /// WaitOne() yet, they do to queue up waiting for the signal. After the first call to WaitOne() occurs, the semaphore will
        /// release everything at once and only the first caller will continue to have a signalled event.  In order to fix this, I
        /// have implemented a counter that will increment itself each time Set() is called and decrement itself each time WaitOne()
        /// returns. When signalled, it will check to see if the signal still remains and only resets when the counter is zero.
        /// I know this is cumbersome, but as far as I know, it is the only alternative.
        /// </remarks>
        public void WaitOne()
        {
            // A waiter that finds every signal already taken by another waits again.
            bool blnSignalTaken = false;
            while (!blnSignalTaken)
            {
                //Wait here until the event occurs.
                mManualEvent.WaitOne();

                lock (mobjLock)
                {
                    //When the event has occurred, check to see if the counter is set to zero.
                    if (this.mlngCount > 0)
                    {
                        //Each time a thread passes this point, decrement the counter.
                        this.mlngCount--;
                        blnSignalTaken = true;

                        //If we are at zero, that means we're the very last thing waiting. The event should be reset. Otherwise, leave the
                        //event live.
                        if (this.mlngCount == 0)
                        {
                            // Reset happens only when every Set has been matched by a wait. For example,
                            // two Set calls before any wait give a count of 2. The first waiter leaves the
                            // count at 1 and the event set, and the second takes it to 0 and resets it.
                            mManualEvent.Reset();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Destructor
        /// </summary>
        ~ PELNETOSemaphore()
        {
            Dispose(false);
        }

        /// <summary>
        /// Called by the deconstructor of this class to release 
        /// resources when the object is destroyed.
        /// </summary>
        /// <param name="disposing">True if disposing of the object, false if the object is 
        /// being finalized.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && !base.IsDisposed)
            {
                try
                {
                    if (this.mManualEvent != null)
                    {
                        // After Close the event is null, and further Set or WaitOne calls would
                        // fail.
                        this.mManualEvent.Close();
                        this.mManualEvent = null;
                    }
                }
                catch (Exception)
                {
                    //We can't really do anything here. Just swallow the exception.
                }
            }

            base.Dispose(disposing);

        }
    }

	/// <summary>Class that logs data for the ELM</summary>
    public class ELMLog : PELNETOTraceLog
    {
        /// <summary>Singleton for the ELM Log</summary>
        private static ITraceLog mobjTraceLogInstance = new ELMLog();

        /// <summary>Gets the TraceSwitch instance associated with the current instance of this trace log</summary>
        public static TraceSwitch TraceLogSwitch
        {
            get
            {
                return mobjTraceLogInstance.TraceLogSwitch;
            }
        }

        /// <summary>Initializes the ELM Log</summary>
        private ELMLog() : base("ELM.log", new TraceSwitch("ELMTraceSwitch", "Group Policy Arm"))
        {
        }

        /// <summary>Logs data</summary>
        public static void Log(string textToLog, TraceLevel traceLevelDesired)
        {
            // Whether the text is written is decided by the shared instance against the requested
            // trace level.
            mobjTraceLogInstance.Log(textToLog, traceLevelDesired);
        }

        /// <summary>Disposes of the ELM Log</summary>
        public static void Dispose()
        {
            // Failures are swallowed so that disposing the shared log during shutdown never
            // throws. The static instance is not cleared, so later Log calls still reach the
            // disposed object.
            try
            {
                mobjTraceLogInstance.Dispose();
            }
            catch
            {
                //We can't really do anything.  Just swallow it.
            }
        }
    }
}
