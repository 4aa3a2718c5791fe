using System;
using System.Collections.Generic;
using System.Text;

namespace SylaRel
{
    public class ExceptionList : Exception
    {
        public ExceptionList(IEnumerable<Exception> exceptions) : base(MakeMessage(exceptions))
        {
            
        }

        private static string MakeMessage(IEnumerable<Exception> exceptions)
        {
            StringBuilder content = new StringBuilder();

            foreach (Exception ex in exceptions)
            {
                content.AppendLine(ex.ToString());
            }

            return content.ToString();
        }
    }
}
