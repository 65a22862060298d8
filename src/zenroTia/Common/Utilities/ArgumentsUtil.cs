using System;
using LogonSimulator;

namespace zenroTia.Common.Utilities
{
    class ArgumentsUtil : CommandLineParser
    {
        public ArgumentsUtil(String[] args) : base(args)
        {
        }

        public ArgumentsUtil(String[] args, string prefix) : base(args, prefix)
        {
        }

        public Boolean Verbose
        {
            get
            {
                var value = GetArgument("Verbose");
                if (string.IsNullOrEmpty(value))
                {
                    return true;
                }

                var tempValue = value.ToLower();
                if (tempValue.StartsWith("y")) 
                {
                    return true;
                }
                return false;
            }
        }

        public string Model {
            get {
                var value = GetArgument("Model");
                if (string.IsNullOrEmpty(value)) {
                    return "none";
                }
                return value;
            }
        }

        public Boolean isProxyEnabled
        {
            get
            {
                var value = GetArgument("ProxyEnabled");
                if (string.IsNullOrEmpty(value))
                {
                    return false;
                }

                var tempValue = value.ToLower();
                if (tempValue.StartsWith("y") || tempValue.StartsWith("true"))
                {
                    return true;
                }
                return false;
            }
        }
    }
}
