/*
 * Collects prefixed name and value pairs from the command line into a case-insensitive dictionary
 * once, at construction, and answers lookups from subclasses. Keys are stored as typed, with the
 * prefix included, so a lookup tries the given name first, then the name with the prefix added,
 * then the name with it removed.
 */
using System;
using System.Collections.Generic;

namespace LogonSimulator
{
  internal class CommandLineParser
  {
    private const string DefaultPrefix = "-";
    private readonly string prefix;
    private Dictionary<string, string> arguments = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

    protected CommandLineParser(string[] args, string prefix)
    {
      this.prefix = !string.IsNullOrEmpty(prefix) ? prefix : DefaultPrefix;
      if (args == null || args.Length == 0)
        return;
      this.Parse(args);
    }

    protected CommandLineParser(string[] args)
    {
      prefix = DefaultPrefix;
      if (args == null || args.Length == 0)
        return;
      this.Parse(args);
    }

    protected string Prefix
    {
      get
      {
        return prefix;
      }
    }

    private void Parse(
      string[] args)
    {
      for (int index = 0; index < args.Length; ++index)
      {
        string key = string.Empty;
        string value = string.Empty;
        // A token counts as a key only if it starts with the prefix and another token follows it.
        // That next token becomes the value even if it is prefixed too. For example, -Model free
        // -Verbose stores only Model=free, because -Verbose has no value after it.
        if (!string.IsNullOrEmpty(args[index]) && this.IsPrefixed(args[index]) && index + 1 < args.Length)
        {
          key = args[index];
          value = args[index + 1];
          // The first occurrence wins, so a repeated key keeps its earlier value.
          if (!this.arguments.ContainsKey(key))
            this.arguments.Add(key, value);
          // Skips over the value token so it is not read as a key.
          ++index;
        }
      }
    }

    protected virtual bool HasArgument(
      string name)
    {
      string key;
      return this.HasArgument(name, out key);
    }

    protected virtual string GetArgument(
      string name)
    {
      string key;
      // Returns null when no form of the name matches, and the option properties treat that as
      // missing.
      return this.HasArgument(name, out key) ? this.arguments[key] : null;
    }

    private bool IsPrefixed(
      string value)
    {
      return !string.IsNullOrEmpty(value) && value.StartsWith(this.prefix);
    }

    private string RemovePrefix(
      string name)
    {
      return !this.IsPrefixed(name) ? name : name.Substring(this.prefix.Length);
    }

    private string AddPrefix(
      string name)
    {
      return this.IsPrefixed(name) ? name : this.prefix + name;
    }

    private bool HasArgument(
      string name, out string foundKey)
    {
      if (!string.IsNullOrEmpty(name))
      {
        if (this.arguments.ContainsKey(name))
        {
          foundKey = name;
          return true;
        }
        string prefixedKey = this.AddPrefix(name);
        if (this.arguments.ContainsKey(prefixedKey))
        {
          foundKey = prefixedKey;
          return true;
        }
        string unprefixedKey = this.RemovePrefix(name);
        if (this.arguments.ContainsKey(unprefixedKey))
        {
          foundKey = unprefixedKey;
          return true;
        }
      }
      foundKey = name;
      return false;
    }
  }
}
