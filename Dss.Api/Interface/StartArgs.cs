/*
 * Wraps one command-line argument as a position in a shared list, so callers can step forward to
 * the values after it; each instance holds the list and its own index rather than a link.
 */
using System.Collections.Generic;

namespace Dss.Api.Interface
{
    public class StartArgs
    {
        private readonly int _index;
        private readonly string _argumentText;
        private readonly List<StartArgs> _arguments;

        public StartArgs(List<StartArgs> args, int index, string argument)
        {
            _index = index;
            _arguments = args;
            _argumentText = argument;
        }

        public StartArgs Next
        {
            get
            {
                // The last item has no successor: with three arguments, index 2 returns null.
                if (_index >= _arguments.Count - 1)
                {
                    return null;
                }

                return _arguments[_index + 1];
            }
        }

        public StartArgs Take()
        {
            return Next;
        }

        public StartArgs[] Take(int count)
        {
            var list = new List<StartArgs>();
            StartArgs start = this;
            // Stops early at the end of the list: with a, b, c and this at a, Take(5) yields b and
            // c.
            for (int i = 0; i < count; i++)
            {
                var p = start.Next;
                if (p == null)
                {
                    break;
                }

                list.Add(p);
                start = p;
            }

            return list.ToArray();
        }

        public override string ToString()
        {
            return _argumentText;
        }

        public static implicit operator string(StartArgs argument)
        {
            // A null argument converts to an empty string instead of throwing.
            return argument?._argumentText ?? string.Empty;
        }
    }
}
