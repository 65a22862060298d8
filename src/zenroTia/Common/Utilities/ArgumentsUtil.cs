using System;

namespace zenroTia.Common.Utilities
{
    class ArgumentsUtil : ArgumentsStore
    {
        public ArgumentsUtil(String[] args) : base(args)
        {
        }

        public ArgumentsUtil(String[] args, string keyLeadingPattern) : base(args, keyLeadingPattern)
        {
        }

        public Boolean Verbose
        {
            get
            {
                var value = GetValue("Verbose");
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
                var value = GetValue("Model");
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
                var value = GetValue("ProxyEnabled");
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
