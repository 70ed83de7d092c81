/*
 * Keeps a list of declared named parameters, fills their values from the process command line and
 * prints one help line for each. A parameter must be declared with AddParamter before
 * ReadArgsFromProgram runs, since values are accepted only for declared names. Each value is
 * converted to the declared type and stored through a setter that checks the type exactly; names
 * match case-insensitively.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using log4net;

namespace FennoRel.CommandLine
{
    public class ParameterHelper
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(ParameterHelper));

        readonly List<Paramter> parameters = new List<Paramter>();

        public void AddParamter(string name, string helpText, Type valueType, object valueDefault = null)
        {
            parameters.Add(new Paramter(name, helpText, valueType, valueDefault));
        }

        /// <summary>
        /// Single throws when no parameter, or more than one, has this name. Convert.ChangeType
        /// turns the string "5" into 5 for an int parameter so that it passes the setter's
        /// exact-type check.
        /// </summary>
        public void SetParamterValue(string name, object value)
        {
            var p = parameters.Single(x => x.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase));
            typeof(Paramter).GetProperty("Value").SetValue(p, Convert.ChangeType(value, p.ValueType), null);
        }

        /// <summary>
        /// Returns default(T) for an unknown name. Otherwise the stored object is cast or unboxed
        /// to T, so T must be the declared type.
        /// </summary>
        public T GetParamter<T>(string name)
        {
            var p = parameters.SingleOrDefault(x => x.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase));

            if (p != null)
                return (T)p.Value;
            else
                return default(T);
        }
        
        /// <summary>
        /// Reades parameters from System.Environment.CommandLine
        /// </summary>
        /// <param name="skip">How many values schould be skipt, because often the first one is the executable path</param>
        public void ReadArgsFromProgram(int skip = 0)
        {
            var args =System.Environment.GetCommandLineArgs();
            bool expectValue = false;
            string parameterName = string.Empty;

            // Element 0 is the executable, hence skip+1. Arguments alternate as /name value, so
            // /Server db1 sets Server to db1. Right after a /name, the next argument is always
            // taken as the value, even when it starts with /. A value without a /name before it is skipped.
            for (int i = skip+1; i < args.Length; i++)
            {
                if (args[i].StartsWith("/") && !expectValue)
                {
                    parameterName = args[i].Remove(0, 1);
                    expectValue = true;
                }
                else if (expectValue)
                {
                    SetParamterValue(parameterName, args[i]);

                    expectValue = false;
                }
            }
        }

        public void PrintConsoleHelpText()
        {
            foreach (var p in parameters)
            {
                Console.WriteLine("{0} = {1} \t\t{2}", p.Name, p.ValueType.Name, p.HelpText);
            }
        }

        public class Paramter
        {
            private object value;

            #region Constructors

            public Paramter(string name, string helpText, Type valueType, object value)
            {
                this.Name = name;
                this.HelpText = helpText;
                this.ValueType = valueType;
                this.Value = value;
            }

            #endregion


            #region Properties

            public string Name { get; set; }
            public string HelpText { get; set; }
            public Type ValueType { get; set; }
            /// <summary>
            /// Assigning null is ignored and the current value is kept. Any other value must be
            /// exactly ValueType, and even a derived type throws InvalidCastException.
            /// </summary>
            public object Value 
            { 
                get {return value;}
                set 
                {
                    if (value != null)
                    {
                        if (value.GetType().Equals(ValueType))
                        {
                            this.value = value;
                        }
                        else
                        {
                            throw new InvalidCastException();
                        }
                    }
                }
            }

            #endregion

            public override string ToString()
            {
                return string.Format("{0}: {1}", Name, Value);
            }
        }

    }
}
