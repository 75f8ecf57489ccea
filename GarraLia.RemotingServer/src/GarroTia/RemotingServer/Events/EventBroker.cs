/*
 * Routes named events between publishers and handlers kept in two EventHandlerLists keyed by event
 * name. RegisterPublisher uses reflection to attach a wrapper to an object's event, so firing that
 * event calls back into the Raise overload that matches its handler type, and that overload runs
 * the handlers stored by RegisterListener or Register. Each Raise overload calls handlers one
 * delegate at a time, so a handler that throws a caught exception does not stop the rest. A
 * handler that fails with a RemotingException is dropped. Names are interned before every use
 * because EventHandlerList matches keys by reference.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Lifetime;
using System.Runtime.Remoting.Messaging;
using GarroTia.RemotingSharedLib;

namespace GarroTia.RemotingServer.Events
{
    #region EventHandlingWrapper
    /// <summary>
    /// Holds the delegate attached to a publisher's event and the event name the wrapper forwards
    /// with each call; a plain base instance leaves the delegate null.
    /// </summary>
    [Serializable]
    public class BaseEventHandlingWrapper
    {
        public Delegate OnPublisherEventHandler;
        private string _myEventName;

        public string MyEventName
        {
            get { return _myEventName; }
            set { _myEventName = value; }
        }
    }

    /// <summary>
    /// Adapts a MessageEventHandler event to OnRaiseDelegate: the publisher's event calls
    /// OnPublisherEvent, which prepends the stored event name and hands both to the broker's
    /// callback.
    /// </summary>
    [Serializable]
    public class EventHandlingWrapper : BaseEventHandlingWrapper
    {
        private readonly OnRaiseDelegate _raiseEventHandler;

        public EventHandlingWrapper(string eventName, OnRaiseDelegate raiseEventHandler)
        {
            _raiseEventHandler = raiseEventHandler;
            // Built here so that RegisterPublisher can attach it without knowing which wrapper
            // subtype it holds.
            OnPublisherEventHandler = new MessageEventHandler(OnPublisherEvent);
            MyEventName = eventName;
        }

        public void OnPublisherEvent(MessageEventArgs e)
        {
            if (_raiseEventHandler != null)
            {
                _raiseEventHandler(MyEventName, e);
            }
        }
    }

    /// <summary>
    /// The same adapter for ProgressHandler events, forwarding the sender and arguments along with
    /// the name.
    /// </summary>
    [Serializable]
    public class ProgressEventHandlingWrapper : BaseEventHandlingWrapper
    {
        private readonly OnRaiseProgressDelegate _raiseEventHandler;

        public ProgressEventHandlingWrapper(string eventName, OnRaiseProgressDelegate raiseEventHandler)
        {
            _raiseEventHandler = raiseEventHandler;
            OnPublisherEventHandler = new ProgressHandler(OnPublisherEvent);
            MyEventName = eventName;
        }
        
        public void OnPublisherEvent(object sender, ProgressEventArgs e)
        {
            if (_raiseEventHandler != null)
            {
                _raiseEventHandler(MyEventName, sender, e);
            }
        }
    }

    /// <summary>
    /// Marked serializable, but both handler lists are excluded, so registered handlers are not
    /// carried with a serialized copy.
    /// </summary>
    [Serializable]
    public class EventBroker
    {
        /// <summary>
        /// Handlers added by Register, read by the EventArgs overload and first by the
        /// ProgressEventArgs overload of Raise.
        /// </summary>
        [NonSerialized]
        private readonly EventHandlerList _handlerList = new EventHandlerList();
        /// <summary>
        /// Handlers added by RegisterListener, read by the MessageEventArgs overload of Raise, and
        /// by the progress overload only when _handlerList has nothing under the name.
        /// </summary>
        [NonSerialized]
        private readonly EventHandlerList _handlerListenerList = new EventHandlerList();

        #region "Publisher"

        /// <summary>
        /// The named event must exist on the sender's runtime type, or GetEvent returns null and
        /// its first use throws. The event's delegate type picks the wrapper, and the Raise method
        /// group binds to the overload with the matching signature: MessageEventHandler events
        /// reach Raise(string, MessageEventArgs), and ProgressHandler events reach Raise(string,
        /// object, ProgressEventArgs). For any other delegate type the wrapper stays a base
        /// instance with a null delegate.
        /// </summary>
        public void RegisterPublisher(object sender, string myEventName)
        {
            var eventInfo = sender.GetType().GetEvent(myEventName);
            BaseEventHandlingWrapper wrapper = new BaseEventHandlingWrapper();

            if (eventInfo.EventHandlerType == typeof(MessageEventHandler))
            {
                wrapper = new EventHandlingWrapper(myEventName, Raise);
            }
            if (eventInfo.EventHandlerType == typeof(ProgressHandler))
            {
                wrapper = new ProgressEventHandlingWrapper(myEventName, Raise);
            }
            eventInfo.AddEventHandler(sender, wrapper.OnPublisherEventHandler);

        }

        /// <summary>
        /// Unlike Register, this does not check for duplicates, so adding the same handler twice
        /// makes it run twice per raise.
        /// </summary>
        public void RegisterListener(string myEventName, MessageEventHandler listenerEventHandler)
        {
            var eventName = String.Intern(myEventName);
            _handlerListenerList.AddHandler(eventName, listenerEventHandler);
        }

        public void RegisterListener(string myEventName, ProgressHandler listenerEventHandler)
        {
            var eventName = String.Intern(myEventName);
            _handlerListenerList.AddHandler(eventName, listenerEventHandler);
        }

        #endregion

        #region "Subscriber"

        /// <summary>
        /// For subscriber (like a handler in ViewModel or View)
        /// </summary>
        public void Register(string myEvent, EventHandler action)
        {
            var eventName = String.Intern(myEvent);
            var eventHandler = (EventHandler)_handlerList[eventName];

            // Skips an action that is already present, comparing by delegate equality (same target
            // and method), so a subscriber that registers again is not called twice.
            if (eventHandler != null && (eventHandler.GetInvocationList().ToList().Contains(action)))
            {
                return;
            }

            _handlerList.AddHandler(eventName, action);
        }

        public void Raise(string myEvent, object sender, EventArgs args)
        {
            var eventName = String.Intern(myEvent);
            var eventHandler = (EventHandler)_handlerList[eventName];
            EventHandler del = null;

            if (eventHandler == null)
            {
                return;
            }

            // GetInvocationList returns a copy, so removing a failing handler inside the loop does
            // not disturb the iteration.
            foreach (var o in eventHandler.GetInvocationList())
            {
                del = o as EventHandler;
                if (del == null) continue;

                try
                {
                    del(sender, args);
                }
                catch (RemotingException)
                {
                    //Remove connexion from Local EventHandlerList
                    UnRegister(eventName, o);

                }
                catch (TargetInvocationException ex)
                {
                    _handlerList.RemoveHandler(myEvent, del);
                    Trace.WriteLine("Raise" + ex.Message);
                    Trace.WriteLine("Raise" + ex.StackTrace);
                }
                catch (Exception ex)
                {
                    // Other exceptions are only traced; the handler stays registered and the
                    // remaining handlers still run.
                    Trace.WriteLine("Raise" + ex.Message);
                    Trace.WriteLine("Raise" + ex.StackTrace);
                }
            }
        }

        /// <summary>
        /// For a Publisher who needs to raise the event in form (like .ProgressChanged)
        /// </summary>
        public void Raise(string myEvent, MessageEventArgs args)
        {
            var eventName = String.Intern(myEvent);
            var eventHandler = (MessageEventHandler)_handlerListenerList[eventName];
            MessageEventHandler del = null;

            if (eventHandler == null)
            {
                return;
            }

            // Only RemotingException and TargetInvocationException are caught here; any other
            // exception leaves the loop and reaches the publisher that fired the event.
            foreach (var o in eventHandler.GetInvocationList())
            {
                del = o as MessageEventHandler;
                if (del == null) continue;

                try
                {
                    del(args);
                }
                catch (RemotingException)
                {
                    //Remove connexion from Local EventHandlerList
                    UnRegisterListener(eventName, del);

                }
                catch (TargetInvocationException ex)
                {
                    _handlerListenerList.RemoveHandler(myEvent, del);
                    Trace.WriteLine("Raise" + ex.Message);
                    Trace.WriteLine("Raise" + ex.StackTrace);
                }
            }
        }

        /// <summary>
        /// For a Publisher who needs to raise the event in form (like .ProgressChanged)
        /// </summary>
        public void Raise(string myEvent, object sender, ProgressEventArgs args)
        {
            var eventName = String.Intern(myEvent);
            // _handlerList wins: the listener list is read only when _handlerList has nothing
            // under the name, so when both hold handlers only the Register ones run.
            var eventHandler = (ProgressHandler)_handlerList[eventName];
            if (eventHandler == null)
            {
                eventHandler = (ProgressHandler)_handlerListenerList[eventName];
                if (eventHandler == null)
                {
                    return;
                }
            }
            ProgressHandler del = null;

            foreach (var o in eventHandler.GetInvocationList())
            {
                del = o as ProgressHandler;
                if (del == null) continue;
                try
                {
                    del(sender, args);
                }
                catch (RemotingException)
                {
                    //Remove connexion from Local EventHandlerList
                    UnRegister(eventName, o);
                    // The failed delegate may have come from either list, so it is removed from
                    // both.
                    UnRegisterListener(eventName, del);

                }
                catch (TargetInvocationException ex)
                {
                    _handlerList.RemoveHandler(myEvent, del);
                    Trace.WriteLine("Raise" + ex.Message);
                    Trace.WriteLine("Raise" + ex.StackTrace);
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("Raise" + ex.Message);
                    Trace.WriteLine("Raise" + ex.StackTrace);
                }
            }
        }
        /// <summary>
        /// Attaches the handler straight to the instance's event, with no wrapper and no entry in
        /// either list, so none of the broker's Raise or UnRegister methods reach it.
        /// </summary>
        public void RegisterEvent(object instance, string eventName, Delegate handler)
        {
            var eventInfo = instance.GetType().GetEvent(eventName);
            eventInfo.AddEventHandler(instance, handler);
        }

        #endregion

        #region "UnRegister"

        /// <summary>
        /// Removes from _handlerList only; listeners need UnRegisterListener. A delegate that is
        /// not registered leaves the list unchanged.
        /// </summary>
        public void UnRegister(string eventName, Delegate action)
        {
            var eventNameIntern = String.Intern(eventName);
            _handlerList.RemoveHandler(eventNameIntern, action);
        }

        public void UnRegisterListener(string myEventName, MessageEventHandler listenerEventHandler)
        {
            var eventName = String.Intern(myEventName);
            _handlerListenerList.RemoveHandler(eventName, listenerEventHandler);
        }

        public void UnRegisterListener(string myEventName, ProgressHandler listenerEventHandler)
        {
            var eventName = String.Intern(myEventName);
            _handlerListenerList.RemoveHandler(eventName, listenerEventHandler);
        }

        #endregion
    }
    #endregion
}
