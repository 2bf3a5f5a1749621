/*
 * Maps resource types to provider types and builds a new provider instance on each lookup.
 */
using System;
using System.Collections;

namespace CyviNo.Updater
{
    public class UpdaterProviderFactory
    {
        private static Hashtable registeredProviders = new Hashtable();

        public static void RegisterProvider(Type updaterResourceType, Type providerType)
        {
            // Registering the same resource type twice throws, because Hashtable.Add rejects
            // duplicate keys.
            registeredProviders.Add(updaterResourceType, providerType);
        }

        public static IUpdaterProvider GetProviderByResourceType(Type updaterResourceType)
        {
            // An unregistered type reads back null from the Hashtable and is reported with its
            // type name.
            Type type = (Type)registeredProviders[updaterResourceType];
            if (type == null)
                throw new NullReferenceException(String.Format("No registered provider was found for downloader resource type => {0}", updaterResourceType));
            
            return CreateProviderFromType(type);
        }

        private static IUpdaterProvider CreateProviderFromType(Type type)
        {
            // The provider type needs a public parameterless constructor for
            // Activator.CreateInstance.
            return (IUpdaterProvider)Activator.CreateInstance(type);
        }
    }
}
