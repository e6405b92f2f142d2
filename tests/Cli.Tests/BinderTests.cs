using System;
using System.Linq;
using System.Reflection;
using Xunit;

public class BinderTests
{
    class Sample
    {
        public string Text;
        public int Number;
        public int Count { get; set; }
        public string Label { get; set; }
        public void Take(int number) { }
        public void Take(string text) { }
    }

    [Fact]
    public void MembersAreChosenByTheirDeclaredTypeAndANullArgumentFitsAReferenceParameter()
    {
        const BindingFlags flags = BindingFlags.Public | BindingFlags.Instance;
        var binder = new GenericMethodBinder();
        Assert.Equal("Number", binder.BindToField(flags, typeof(Sample).GetFields(flags), 5, null).Name);
        Assert.Equal("Label", binder.SelectProperty(flags, typeof(Sample).GetProperties(flags), typeof(string), Type.EmptyTypes, null).Name);
        object[] args = { null };
        MethodBase[] takes = typeof(Sample).GetMethods(flags).Where(method => method.Name == "Take").ToArray();
        Assert.Equal(typeof(string), binder.BindToMethod(flags, takes, ref args, null, null, null, out _).GetParameters()[0].ParameterType);
    }
}
