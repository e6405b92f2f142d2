/// <summary>
/// Keeps an emitted dynamic method and a delegate type from construction, and on each call makes a
/// delegate of that type with its first parameter bound to the given target.
/// </summary>
internal sealed class DynamicDelegateBinder {
    private System.Reflection.Emit.DynamicMethod method;
    private System.Type delegateType;
    public DynamicDelegateBinder(System.Reflection.Emit.DynamicMethod method, System.Type delegateType) {
        this.method = method;
        this.delegateType = delegateType;
    }
    public System.Delegate BindDelegate(object target) {
        return this.method.CreateDelegate(this.delegateType, target);
    }
}
