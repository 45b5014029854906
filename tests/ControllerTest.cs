using System;
using xidcusb;
using Xunit;

// The stand-in keeps one state per port for the whole process, so tests must not run in parallel.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace xidcusb.Tests
{
    /// <summary>Each test starts with the first controller of xidcusb.runsettings open.</summary>
    public abstract class ControllerTest : IDisposable
    {
        protected const string Controller0 = "xi-com:///dev/ttyACM0";
        protected const string Controller1 = "xi-com:///dev/ttyACM1";
        protected const string OtherPort = "com:///dev/ttyS0";

        protected readonly int id = API.open_device(Controller0);

        public void Dispose() => API.close_device(id);

        protected State Status(int device)
        {
            Assert.Equal(Result.ok, API.get_status(device, out State state));
            return state;
        }

        /// <summary>A struct whose every field holds a different value, from first on.</summary>
        protected static T Distinct<T>(int first) where T : struct
        {
            object boxed = new T();
            foreach (var field in typeof(T).GetFields())
                field.SetValue(boxed, field.FieldType.IsEnum ? Enum.ToObject(field.FieldType, first++) : Convert.ChangeType(first++, field.FieldType));
            return (T)boxed;
        }
    }
}
