/*
 * Keeps update-check results as string values under one registry key, and passes XML text to a
 * window. A producer builds an XmlMessage, and WindowMessenger queues its serialized text and
 * posts a bare notification. The window's handler then calls TakeNextMessage to fetch the text.
 * The posted message carries no data, so the queue is the only channel for content, and each
 * queued item gets its own post.
 */
using Microsoft.Win32;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml.Linq;


namespace Routing
{
    /// <summary>
    /// Each property reads or writes one named value under RegistryKeyPath, which is recomputed on
    /// every access. Registry.SetValue creates the key if it is missing. Registry.GetValue returns
    /// the "" default when the value is absent, but null when the key itself is absent, so a getter
    /// can return either.
    /// </summary>
    [ComVisibleAttribute(false)]
    class UpdateCheckStore
    {
        private const String LastCheckedName = "LastChecked";
        private const String LatestVersionName = "LatestVersion";
        private const String DownloadUrlName = "DownloadUrl";
        private const String MessageName = "Message";

        private string RegistryKeyPath
        {
            get
            {
                return AppConfiguration.ApplicationKey + ResourceStrings.GetString(0xA688);
            }
        }

        public string LastChecked
        {
            get
            {
                // Here and in the other getters, the string cast throws InvalidCastException if
                // the stored value has a non-string registry type, such as a DWORD.
                return (string)Registry.GetValue(
                       this.RegistryKeyPath,
                       ResourceStrings.GetString(0xA6B7), "");
            }
            set
            {
                Registry.SetValue(
                            this.RegistryKeyPath,
                            ResourceStrings.GetString(0xA6B7),
                            value);
            }
        }

        public string LatestVersion
        {
            get
            {
                return (string)Registry.GetValue(
                       this.RegistryKeyPath,
                       ResourceStrings.GetString(0xA6CE), "");
            }
            set
            {
                Registry.SetValue(
                            this.RegistryKeyPath,
                            ResourceStrings.GetString(0xA6CE),
                            value);
            }
        }

        public string DownloadUrl
        {
            get
            {
                return (string)Registry.GetValue(
                       this.RegistryKeyPath,
                       ResourceStrings.GetString(0xA6E9), "");
            }
            set
            {
                Registry.SetValue(
                            this.RegistryKeyPath,
                            ResourceStrings.GetString(0xA6E9),
                            value);
            }
        }

        public string Message
        {
            get
            {
                return (string)Registry.GetValue(
                       this.RegistryKeyPath,
                       ResourceStrings.GetString(0x20C5), "");
            }
            set
            {
                Registry.SetValue(
                            this.RegistryKeyPath,
                            ResourceStrings.GetString(0x20C5),
                            value);
            }
        }
    }

    /// <summary>
    /// The ConcurrentQueue lets any thread enqueue while the window thread dequeues, and messageId
    /// is the window message posted as a wake-up for each queued item.
    /// </summary>
    [ComVisibleAttribute(false)]
    class WindowMessenger
    {
        private IntPtr windowHandle;
        private uint messageId;
        private ConcurrentQueue<string> messages { get; } = new ConcurrentQueue<string>();

        public WindowMessenger(IntPtr windowHandle, uint messageId)
        {
            this.windowHandle = windowHandle;
            this.messageId = messageId;
        }

        internal static WindowMessenger Empty
        {
            get
            {
                return new WindowMessenger(IntPtr.Zero, 0);
            }
        }

        /// <summary>
        /// Returns the oldest queued text, or string.Empty when nothing is queued, so the caller
        /// cannot tell an empty-text message from an empty queue.
        /// </summary>
        public string TakeNextMessage()
        {
            if (this.messages.TryDequeue(out var text))
            {
                return text;
            }
            return string.Empty;
        }

        private void QueueAndNotify(string text)
        {
            // Enqueueing before posting means the text is already queued when the window handles
            // the notification; in the reverse order the handler could find the queue empty.
            this.messages.Enqueue(text);
            this.Notify();
        }

        public void QueueAndNotify(XmlMessage message)
        {
            this.QueueAndNotify(message.ToString());
        }
        public void SendText(string type)
        {
            this.QueueAndNotify(new XmlMessage(type));
        }

        public IntPtr WindowHandle
        {
            get
            {
                return this.windowHandle;
            }
            private set
            {
                this.windowHandle = value;
            }
        }

        private void Notify()
        {
            // PostMessage returns without waiting for the window; wParam and lParam are zero
            // because the text travels through the queue.
            PostMessage(this.windowHandle, this.messageId, 0, 0);
        }

        [DllImport("user32.dll", EntryPoint = "PostMessage")]
        private static extern bool PostMessage(IntPtr hWnd, uint msg, int wParam, int lParam);
    }

    [ComVisibleAttribute(false)]
    class XmlMessage
    {
        private String type;
        private XElement payload;
        /// <summary>
        /// Field names must be unique, because Dictionary.Add throws ArgumentException on a
        /// duplicate name.
        /// </summary>
        private Dictionary<String, Object> fields = new Dictionary<string, Object>();

        public XmlMessage(String type)
        {
            this.Type = type;
        }
        public XmlMessage(String type, XElement payload)
        {
            this.Type = type;
            this.payload = payload;
        }

        private String Type
        {
            get
            {
                return this.type;
            }
            set
            {
                type = value;
            }
        }

        public XmlMessage AddField(String name, Object value)
        {
            this.fields.Add(name, value);
            return this;
        }

        /// <summary>
        /// Null, empty or whitespace text clears any payload; any other text must be a single
        /// well-formed XML element, or XElement.Parse throws XmlException.
        /// </summary>
        public XmlMessage WithPayload(String xml)
        {
            if (string.IsNullOrWhiteSpace(xml))
            {
                this.payload = null;
                return this;
            }
            this.payload = XElement.Parse(xml);
            return this;
        }

        public override string ToString()
        {
            var root = new XElement(ResourceStrings.GetString(0x20C5));
            root.Add(new XAttribute(ResourceStrings.GetString(0x8DEC), this.Type));
            foreach (var field in this.fields)
            {
                // The field name becomes an element name, so it must be a valid XML name, and the
                // value becomes its text. For example, the field ("count", 3) becomes a count
                // child containing 3.
                root.Add(new XElement(field.Key, field.Value));
            }
            if (this.payload != null)
            {
                // Adding an element that already has a parent copies it, so ToString can be called
                // repeatedly with the same payload.
                root.Add(this.payload);
            }
            return root.ToString();
        }
    }
}
