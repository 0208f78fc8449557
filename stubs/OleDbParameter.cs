// Stand-in for System.Data.OleDb.OleDbParameter, compiled into the service assembly:
// Mono 6.8 does not implement OleDb (its constructor throws NotImplementedException).
// It carries only the members the service calls; Settings.DataFunction binds the values by position.
namespace System.Data.OleDb
{
    public sealed class OleDbParameter
    {
        public OleDbParameter(string name, object value)
        {
            ParameterName = name;
            Value = value;
        }

        public string ParameterName { get; set; }

        public object Value { get; set; }
    }
}
