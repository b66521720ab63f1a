/*
 * Answers whether a command-line argument is present and returns its parsed entry. Each
 * constructor call wraps every element of Environment.GetCommandLineArgs, program path included,
 * in a StartArgs. Has and Get always consult one static parser, built on their first call, rather
 * than the instance they are called on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dss.Api.Interface;

namespace Dss.Business.Implement
{
    public class StartArgsParser : IStartArgsParser
    {
        private static StartArgsParser _instance;
        private readonly List<StartArgs> _args;

        public StartArgsParser()
        {
            var commandLineArgs = Environment.GetCommandLineArgs();

            _args = new List<StartArgs>();
            for (var i = 0; i < commandLineArgs.Length; i++)
            {
                _args.Add(new StartArgs(_args, i, commandLineArgs[i]));

            }
        }


        public bool Has(string argumentName)
        {
            if (_instance == null)
            {
                _instance = new StartArgsParser();
            }
            return _instance.HasInner(argumentName);
        }

        public StartArgs Get(string argumentName)
        {
            if (_instance == null)
            {
                _instance = new StartArgsParser();
            }
            return _instance.GetInner(argumentName);
        }



        private bool HasInner(string argumentName)
        {
            // Each entry is converted to string and compared ordinally, so a match must be exact,
            // including case.
            return _args.Count(p => (string)p == argumentName) > 0;
        }

        private StartArgs GetInner(string argumentName)
        {
            // Returns null when no entry matches; when names repeat, the first entry wins.
            return _args.FirstOrDefault(p => (string)p == argumentName);

        }
    }
}
