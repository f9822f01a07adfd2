using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;

namespace PritaNo.Tests
{
    /// <summary>
    /// Stands where the settings UI does: its lines become the service's stdin, and the service's
    /// stdout lines are collected as messages.
    /// </summary>
    class UiChannel : TextWriter
    {
        private readonly BlockingCollection<string> input = new BlockingCollection<string>();
        private readonly BlockingCollection<JObject> output = new BlockingCollection<JObject>();
        private readonly StringBuilder line = new StringBuilder();
        public override Encoding Encoding => Encoding.UTF8;

        public UiChannel()
        {
            Console.SetIn(new Reader(input, ended));
            Console.SetOut(this);
        }

        private readonly System.Threading.ManualResetEventSlim ended = new System.Threading.ManualResetEventSlim();

        /// <summary>
        /// Ends the input and waits for the service's reading loop to see that, so the loop does
        /// not go on to read the next test's input.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            input.CompleteAdding();
            ended.Wait(2000);
        }

        public void Send(string json) => input.Add(json.Replace('\'', '"'));

        public override void Write(char value)
        {
            lock (line)
            {
                if (value != '\n')
                {
                    line.Append(value);
                    return;
                }
                output.Add(JObject.Parse(line.ToString().Trim()));
                line.Clear();
            }
        }

        /// <summary>
        /// The next message of the given type that matches, skipping others; null after three
        /// seconds.
        /// </summary>
        public JObject Next(string type, Func<JObject, bool> match = null)
        {
            var until = DateTime.Now.AddSeconds(3);
            while (DateTime.Now < until)
            {
                if (output.TryTake(out JObject message, 100) && (string)message["type"] == type && (match == null || match(message)))
                {
                    return message;
                }
            }
            return null;
        }

        public JObject Request(string type, string body)
        {
            Send("{'type':'" + type + "','requestId':'r1','body':" + body + "}");
            return Next(type);
        }

        private class Reader : TextReader
        {
            private readonly BlockingCollection<string> lines;
            private readonly System.Threading.ManualResetEventSlim ended;
            public Reader(BlockingCollection<string> lines, System.Threading.ManualResetEventSlim ended) { this.lines = lines; this.ended = ended; }

            public override string ReadLine()
            {
                if (lines.TryTake(out string line, -1))
                {
                    return line;
                }
                ended.Set();
                return null;
            }
        }
    }
}
