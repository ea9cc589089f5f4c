/*
 * Keeps the latest 50 messages, newest first, each with a colour, and raises MessageAdded after
 * every add so views can refresh.
 */
using System;
using System.Collections.Generic;

namespace Quepland
{
    public class MessageManager
    {
        public class Message
        {
            public string Text { get; set; }
            public string Colour { get; set; }
        }

        private const int maxMessages = 50;
        private readonly List<Message> messages = new List<Message>();

        public event EventHandler MessageAdded;

        public void AddMessage(string text)
        {
            AddMessage(text, "black");
        }

        public void AddMessage(string text, string colour)
        {
            messages.Insert(0, new Message { Text = text, Colour = colour });
            if (messages.Count > maxMessages)
            {
                // Once the list passes 50, the oldest entry, at the end, is dropped; since
                // messages arrive one at a time, the list never stays above 50.
                messages.RemoveAt(maxMessages);
            }
            MessageAdded?.Invoke(this, EventArgs.Empty);
        }

        public List<Message> GetMessages()
        {
            return messages;
        }
    }
}
