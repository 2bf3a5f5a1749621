/*
 * Settings collection whose values come from a command-line string. The string constructor checks
 * the inherited Provider and keeps a typed reference to it. It then stores the command line on
 * that provider, whose Load parses it into the collection's items.
 */
using System;
using CyviNo.Configuration;

namespace CyviNo.Updater
{
    public class CommandLineSettingsBase<T> : SettingsCollectionBase<T> where T : SettingsResourceBase, new()
    {
        private CommandLineSettingsProviderBase _Provider;

        public CommandLineSettingsBase()
            : base()
        {
        }

        /// <summary>
        /// Creates settings resource using CommandLineSettingsProviderBase.
        /// </summary>
        /// <param name="commandline"></param>
        /// <exception cref="System.InvalidCastException"/>
        public CommandLineSettingsBase(string commandline) : base()
        {
            // The GetType comparison accepts only this exact class, so a provider derived from
            // CommandLineSettingsProviderBase throws InvalidCastException here.
            if (Provider.GetType() != typeof(CommandLineSettingsProviderBase))
                throw new InvalidCastException("Invalid type of settings provider. Expecting type CommandLineSettingsProviderBase");

            // _Provider is set only on this path, and the Commandline property reads and writes
            // through it.
            _Provider = (CommandLineSettingsProviderBase)Provider;
            _Provider.CommandLine = commandline;
            Commandline = commandline;
        }

        public string Commandline
        {
            get { return _Provider.CommandLine; }
            set { _Provider.CommandLine = value; }
        }
    }

}
