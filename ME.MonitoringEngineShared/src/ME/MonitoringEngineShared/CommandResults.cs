/*
 * Turns a result type id plus JSON bytes from the monitoring engine into a typed result object. On
 * first use of CommandResult, its static constructor scans the executing assembly once for types
 * marked with MonitoringEngineServiceResultAttribute. It builds one CommandResultFactory per type,
 * keyed by that type's CommandResultTypeId value. Each CommandResult constructor looks up the
 * factory for its id and stores what the factory built in Instance. CommandResult<T> adds a check
 * that the built object is a T, letting a generic result through instead.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Reflection;

using ME.MonitoringEngineShared.Commands;

namespace ME.MonitoringEngineShared
{
    class CommandResultFactory
    {
        public CommandResultFactory(string commandResultTypeId, Func<byte[], object> createCommandResult)
        {
            CommandResultTypeId = commandResultTypeId;
            CreateCommandResult = createCommandResult;
        }

        public string CommandResultTypeId { get; private set; }

        public Func<byte[], object> CreateCommandResult { get; private set; }
    }

    class CommandResult
    {
        /// <summary>
        /// Filled once by the static constructor and only read afterwards. Lookups take the first
        /// entry whose id matches, so with duplicate ids the earlier type in GetTypes order wins.
        /// </summary>
        static private CommandResultFactory[] _commandResultFactories;

        /// <summary>
        /// An InvalidOperationException thrown here reaches callers as a
        /// TypeInitializationException on the first use of CommandResult.
        /// </summary>
        static CommandResult()
        {
            List<CommandResultFactory> f = new List<CommandResultFactory>();
            var types = Assembly.GetExecutingAssembly().GetTypes();
            foreach (var t in types)
            {
                var attributes = t.GetCustomAttributes(false);
                var attribute = attributes.FirstOrDefault(o => o is MonitoringEngineServiceResultAttribute);
                if (attribute is MonitoringEngineServiceResultAttribute)
                {
                    string commandResultTypeId = null;
                    // A const string is a public static literal field, so GetFields with these
                    // flags finds it; only the field named CommandResultTypeId is read.
                    var fields = t.GetFields(BindingFlags.Public | BindingFlags.Static);
                    foreach (var field in fields)
                    {
                        if (field.Name == "CommandResultTypeId")
                        {
                            commandResultTypeId = (string)field.GetValue(null);
                            break;
                        }
                    }
                    if (commandResultTypeId == null)
                    {
                        throw new InvalidOperationException("CommandResultTypeId Constant Not Found");
                    }

                    // The method is invoked with a null target and two arguments, so it has to be
                    // a public static Create taking the type id and the JSON bytes.
                    MethodInfo createMethodInfo = t.GetMethod("Create");
                    if (createMethodInfo == null)
                    {
                        throw new InvalidOperationException("Create Method Not Found");
                    }

                    // The lambda captures commandResultTypeId and createMethodInfo, which are
                    // declared inside this loop iteration, so each factory keeps its own pair.
                    f.Add(new CommandResultFactory(commandResultTypeId, (commandResultAsJsonBytes) =>
                    {
                        return createMethodInfo.Invoke(null, new object[] { commandResultTypeId, commandResultAsJsonBytes });
                    }));
                }
            }
            _commandResultFactories = f.ToArray();
        }

        public CommandResult(string commandResultTypeId, byte[] commandResultAsJsonBytes)
        {
            CommandResultTypeId = commandResultTypeId;
            var factory = _commandResultFactories.FirstOrDefault(x => x.CommandResultTypeId == commandResultTypeId);
            Instance = factory.CreateCommandResult(commandResultAsJsonBytes);
        }

        public string CommandResultTypeId { get; private set; }

        public object Instance { get; private set; }

        public bool IsGenericResult
        {
            get { return this.CommandResultTypeId == GenericCommandResult.CommandResultTypeId; }
        }

        public GenericCommandResult GenericCommandResult
        {
            get { return Instance as GenericCommandResult; }
        }
    }

    class CommandResult<T> : CommandResult where T : class
    {
        public CommandResult(string commandResultTypeId, byte[] commandResultAsJsonBytes)
            : base(commandResultTypeId, commandResultAsJsonBytes)
        {
            // A generic result is allowed through even though it is not a T, so callers check
            // IsGenericResult first; ExpectedCommandResult is null in that case.
            if (!(this.Instance is T) && !this.IsGenericResult)
            {
                throw new InvalidOperationException("unexpected class");
            }
        }

        public T ExpectedCommandResult
        {
            get { return Instance as T; }
        }
    }
}
