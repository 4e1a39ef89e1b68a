/*
 * Lets commands with typed arguments run through one untyped entry point. The abstract base
 * exposes Execute over raw bytes. The generic subclass turns those bytes into a T with a factory
 * delegate, then hands that T, the client identity and context, and the callback to a handler
 * delegate. The handler's success flag and result outputs are returned unchanged.
 */
using System;
using ME.MonitoringEngineShared;

namespace ME.MonitoringEngine {
    public abstract class CommandStub {
        public abstract bool Execute(AppDomainClientIdentifier appDomainClientId, AppDomainClientContext appDomainClientState, string commandArgsId, byte[] commandArgs, MarshalByRefObject commandCallback, out string commandResultsTypeId, out byte[] commandResults);

        public CommandStub(bool needsAppDomainClientId) { NeedsAppDomainClientId = needsAppDomainClientId; }

        public bool NeedsAppDomainClientId { get; private set; }
    }

    public class CommandStub<T> : CommandStub {
        /// <summary>
        /// needsAppDomainClientId defaults to true when a caller omits it; the stored flag is not
        /// read by Execute itself.
        /// </summary>
        public CommandStub(CommandHandlerDelegate commandHandler, CommandHandlerArgumentsFactoryDelegate commandHandlerArgumentsFactory, bool needsAppDomainClientId = true) : base(needsAppDomainClientId) {
            CommandHandler = commandHandler;
            CommandHandlerArgumentsFactory = commandHandlerArgumentsFactory;
        }

        public override bool Execute(AppDomainClientIdentifier appDomainClientId, AppDomainClientContext appDomainClientState, string commandArgsTypeId, byte[] commandArgs, MarshalByRefObject commandCallback, out string commandResultsTypeId, out byte[] commandResults) {
            // The factory runs first. If it throws, the exception leaves Execute and the handler
            // is never invoked.
            return CommandHandler.Invoke(appDomainClientId, appDomainClientState, CommandHandlerArgumentsFactory.Invoke(commandArgsTypeId, commandArgs), commandCallback, out commandResultsTypeId, out commandResults);
        }

        public CommandStub<T>.CommandHandlerDelegate CommandHandler { get; private set; }

        public CommandStub<T>.CommandHandlerArgumentsFactoryDelegate CommandHandlerArgumentsFactory { get; private set; }

        /// <summary>
        /// Converts command bytes, tagged by a type id string, into the handler's argument type T.
        /// </summary>
        public delegate T CommandHandlerArgumentsFactoryDelegate(string commandArgsTypeId, byte[] commandArgsAsJson);

        public delegate bool CommandHandlerDelegate(AppDomainClientIdentifier appDomainClientId, AppDomainClientContext appDomainClientState, T commandArguments, MarshalByRefObject commandCallback, out string commandResultsTypeId, out byte[] commandResults);
    }
}
