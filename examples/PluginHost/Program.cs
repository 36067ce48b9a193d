/*
 * Creates the plugin that the loader maps from the first argument, passing the other arguments
 * to its constructor, and prints it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Utils;

if (args.Length == 0)
{
    Console.WriteLine("usage: PluginHost KEY [ARG...]");
    return;
}

object plugin = PluginLoader<object>.GetInstance().Create(args[0], args.Skip(1).Cast<object>().ToList());
Console.WriteLine(plugin == null ? "No plugin found for key " + args[0] + "." : plugin.ToString());
