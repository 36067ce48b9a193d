/*
 * Runs the loader as a caller does. The keys and type names are learned at run time from the
 * loader's own table; one key gets a plugin library written into the base folder before the
 * first Create, the other is left without one. The folder also gets a non-managed .dll and a
 * library whose base type lies in a library that is missing, which Create must pass over.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using Common.Utils;
using Xunit;

namespace Tests
{
    public class PluginBase
    {
        public List<object> Arguments;

        public PluginBase(List<object> arguments)
        {
            Arguments = arguments;
        }
    }

    public class PluginLoaderTests
    {
        private static readonly PluginLoader<PluginBase> Loader = PluginLoader<PluginBase>.GetInstance();
        // Read after GetInstance above, which builds the table.
        private static readonly DictionaryEntry[] Table = ((Hashtable)typeof(PluginLoader<PluginBase>)
            .GetField("hs", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null))
            .Cast<DictionaryEntry>().OrderBy(e => e.Key.ToString()).ToArray();

        static PluginLoaderTests()
        {
            var builder = new PersistedAssemblyBuilder(new AssemblyName("TestPlugin"), typeof(object).Assembly);
            var type = builder.DefineDynamicModule("TestPlugin")
                .DefineType("Plugins." + Table[0].Value, TypeAttributes.Public, typeof(PluginBase));
            var parameters = new[] { typeof(List<object>) };
            var il = type.DefineConstructor(MethodAttributes.Public, CallingConventions.Standard, parameters).GetILGenerator();
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Ldarg_1);
            il.Emit(OpCodes.Call, typeof(PluginBase).GetConstructor(parameters));
            il.Emit(OpCodes.Ret);
            type.CreateType();
            builder.Save(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TestPlugin.dll"));

            File.WriteAllBytes(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Native.dll"), new byte[] { 0x7F, 0x45, 0x4C, 0x46 });
            var missing = new PersistedAssemblyBuilder(new AssemblyName("Missing"), typeof(object).Assembly)
                .DefineDynamicModule("Missing").DefineType("Missing.Base", TypeAttributes.Public);
            missing.CreateType();
            var broken = new PersistedAssemblyBuilder(new AssemblyName("Broken"), typeof(object).Assembly);
            broken.DefineDynamicModule("Broken").DefineType("Broken.Derived", TypeAttributes.Public, missing).CreateType();
            broken.Save(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Broken.dll"));
        }

        [Fact]
        public void CreateBuildsTheMappedTypeWithTheArguments()
        {
            var arguments = new List<object> { "a", 1 };

            PluginBase plugin = Loader.Create(Table[0].Key.ToString(), arguments);

            Assert.Equal(Table[0].Value.ToString(), plugin.GetType().Name);
            Assert.Same(arguments, plugin.Arguments);
        }

        [Fact]
        public void CreateReturnsNullWhenNoLibraryHoldsTheType()
        {
            Assert.Null(Loader.Create(Table[1].Key.ToString(), new List<object>()));
        }
    }
}
