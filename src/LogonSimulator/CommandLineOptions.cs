/*
 * Turns the parsed arguments into typed settings. Each property looks up its value on every read
 * and falls back to its own default when the argument is missing or empty.
 */
using System;

namespace LogonSimulator
{
  internal class CommandLineOptions : CommandLineParser
  {
    public CommandLineOptions(
      string[] args)
      : base(args)
    {
    }

    public CommandLineOptions(
      string[] args,
      string prefix)
      : base(args, prefix)
    {
    }

    public bool Verbose
    {
      get
      {
        string value = this.GetArgument(nameof (Verbose));
        // A missing Verbose argument turns verbose output on. Otherwise only values starting with
        // y, in any case, count as on.
        if (string.IsNullOrEmpty(value))
          return true;
        return value.ToLower().StartsWith("y");
      }
    }

    public string Model
    {
      get
      {
        string value = this.GetArgument(nameof (Model));
        if (string.IsNullOrEmpty(value))
          return "none";
        return value;
      }
    }

    public bool ProxyEnabled
    {
      get
      {
        string value = this.GetArgument(nameof (ProxyEnabled));
        if (string.IsNullOrEmpty(value))
          return false;
        string lower = value.ToLower();
        return lower.StartsWith("y") || lower.StartsWith("true");
      }
    }
  }
}
