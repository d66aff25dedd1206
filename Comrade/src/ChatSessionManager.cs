/*
 * Keeps an observable list of chat sessions and hands out one session per owner and buddy pair,
 * creating it on first request. Lookups scan the list for a GpChatSession or BigBuddyChatSession
 * with that owner and an attached buddy. Creation picks the session type from the big-buddy check,
 * attaches the buddy and stores the session. Close and CloseChatSession close sessions and drop
 * them from the list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using BelbeTia.Presence;

namespace Comrade
{
    public class ChatSessionList : ObservableCollection<IChatSession>
    {
        public ChatSessionList() : base()
        {
        }
    }

    public class ChatSessionManager
    {
        ChatSessionList _chatSessions;

        public ChatSessionManager()
        {
            _chatSessions = new ChatSessionList();
        }

        
        /// <summary>
        /// Linear scan that returns the first match or null, so a later duplicate for the same pair
        /// would never be reached.
        /// </summary>
        private IChatSession FindGpSession(int owner, int buddy)
        {
            foreach (IChatSession session in _chatSessions)
            {
                if (session.OwnerID == owner && (session is GpChatSession || session is BigBuddyChatSession) && session.IsAttached(buddy))
                {
                    return session;
                }
            }
            return null;
        }

        public IChatSession GetGpSession(int owner, int buddy)
        {
            IChatSession session = FindGpSession(owner, buddy);
            if (session != null)
            {
                return session;
            }
            else
            {
                // A buddy counts as big only when the BigBuddyManager lists it and the connection
                // does not also report it as a regular buddy.
                if (!IsBigBuddy(buddy))
                {
                    session = new GpChatSession();
                }
                else
                {
                    session = new BigBuddyChatSession();
                }

                session.OwnerID = owner;
                session.Attach(buddy);
                _chatSessions.Add(session);
                return session;
            }
        }

        /// <summary>
        /// The message's To becomes the owner and its From the buddy, so a received message maps to
        /// the recipient's session with its sender.
        /// </summary>
        public IChatSession GetGpSession(Message message)
        {
            return GetGpSession(message.To, message.From);
        }

        public bool GpSessionExists(int owner, int buddy)
        {
            IChatSession session = FindGpSession(owner, buddy);
            return session != null;
        }

        public bool GpSessionExists(Message message)
        {
            return GpSessionExists(message.To, message.From);
        }


        public void Close()
        {
            foreach (IChatSession session in _chatSessions)
            {
                session.Close();
            }
            // Clearing happens after the loop because changing an ObservableCollection while
            // enumerating it throws.
            _chatSessions.Clear();
        }

        public void CloseChatSession(IChatSession session)
        {
            _chatSessions.Remove(session);
            session.Close();
        }


        bool IsBigBuddy(int id)
        {
            return ApplicationState.Instance.BigBuddyManager.BigBuddies.Contains(id) && !App.Connection.IsBuddy(id); 
        }
    }
}
