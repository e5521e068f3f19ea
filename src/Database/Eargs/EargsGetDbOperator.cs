/*
 * Event arguments carrying a single operator name string and nothing else.
 */
using System;

namespace AlleRel.Database.Eargs
{
    public class EargsGetDbOperator : EventArgs
    {
        public string OperatorName { get; set; }
    }
}
