/*
 * Describes type references by name for metadata entries. MetadataEntry holds a name and a packed
 * token. TypeRef adds an assembly and optional type arguments, and builds display and
 * assembly-qualified names. ElementType wraps another TypeRef and takes its name and assembly from
 * it. Each subclass appends its own suffix and reports a distinct Kind number and Is flag.
 * Computed name parts are cached on first read, so they must be set up before any name is
 * requested.
 */
using System;
using System.Text;

sealed class ArrayType : ElementType {

	int rank;
	string suffix;

	public int Rank {
		get { return rank; }
	}

	public override int Kind {
		get { return 4; }
	}

	public override bool IsArray {
		get { return true; }
	}

	public ArrayType (TypeRef element_type, int rank) : base (element_type)
	{
		this.rank = rank;
	}

	public override string Name {
		// The element name is followed by one bracket pair, for example "Int32" with rank 2 gives
		// "Int32[,]".
		get { return base.Name + GetSuffix (); }
	}

	string GetSuffix ()
	{
		if (suffix == null) {
			var builder = new StringBuilder ();
			builder.Append ("[");
			// A comma is added for every dimension but the last: rank 1 gives "[]" and rank 3
			// gives "[,,]".
			for (int i = 0; i < rank; i++) {
				if (i < rank - 1)
					builder.Append (",");
			}
			builder.Append ("]");
			suffix = builder.ToString ();
		}
		return suffix;
	}
}

sealed class ConstantType : TypeRef {

	object value;
	int table_kind;

	public object Value {
		get { return value; }
		set { this.value = value; }
	}

	/// <summary>
	/// Hides the token-derived TableKind of MetadataEntry with a stored value that is unrelated to
	/// Token when accessed through ConstantType.
	/// </summary>
	public new int TableKind {
		get { return table_kind; }
		set { table_kind = value; }
	}

	public override int Kind {
		get { return 1; }
	}

	public override bool IsConstant {
		get { return true; }
	}

	public ConstantType (string name) : base (name)
	{
	}
}

sealed class GenericType : ElementType {

	string arguments_suffix;
	/// <summary>
	/// Kept apart from TypeRef.Arguments; only this list feeds the suffix of a GenericType name.
	/// </summary>
	public TypeRef [] GenericArguments;

	public override int Kind {
		get { return 2; }
	}

	public override bool IsGenericType {
		get { return true; }
	}

	public bool HasGenericArguments {
		get { return GenericArguments != null && GenericArguments.Length != 0; }
	}

	public GenericType (TypeRef element_type) : base (element_type)
	{
	}

	public override string Name {
		get { return base.Name + GetArgumentsSuffix (); }
	}

	string GetArgumentsSuffix ()
	{
		// Cached on first read, so later changes to GenericArguments do not alter Name.
		if (arguments_suffix == null)
			arguments_suffix = HasGenericArguments ? FormatArguments (GenericArguments) : "";
		return arguments_suffix;
	}
}

sealed class ByRefType : ElementType {

	public override int Kind {
		get { return 5; }
	}

	public override bool IsByRef {
		get { return true; }
	}

	public ByRefType (TypeRef element_type) : base (element_type)
	{
	}

	public override string Name {
		get { return base.Name + "&"; }
	}
}

sealed class PointerType : ElementType {

	public PointerType (TypeRef element_type) : base (element_type)
	{
	}

	public override int Kind {
		get { return 3; }
	}

	public override bool IsPointer {
		get { return true; }
	}

	public override string Name {
		get { return base.Name + "*"; }
	}
}

abstract class ElementType : TypeRef {

	TypeRef element_type;

	public TypeRef Element {
		get { return element_type; }
		set { element_type = value; }
	}

	/// <summary>
	/// Read from the element on every call; with no element this returns null, and a subclass
	/// suffix then stands alone, such as "&amp;".
	/// </summary>
	public override string Name {
		get {
			var element_type = this.Element;
			if (element_type == null)
				return null;

			return element_type.Name;
		}
	}

	public override bool IsElementType {
		get { return true; }
	}

	/// <summary>
	/// Not cached, unlike the TypeRef version, so it follows later changes to the element.
	/// </summary>
	public override string QualifiedName {
		get {
			if (AssemblyInfo == null)
				return Name;

			return Name + ", " + AssemblyInfo.AssemblyName;
		}
	}

	public override AssemblyRef AssemblyInfo {
		get {
			var element_type = this.Element;
			if (element_type == null)
				return null;

			return element_type.AssemblyInfo;
		}
		// Writes through to the wrapped element and so needs a non-null Element.
		set { Element.AssemblyInfo = value; }
	}

	internal ElementType (TypeRef element_type)
	{
		this.Element = element_type;
	}
}

sealed class GenericParameterType : TypeRef {

	int position;

	public int Position {
		get { return position; }
		set { position = value; }
	}

	public GenericParameterType (int position)
	{
		this.Position = position;
	}

	public override bool IsGenericParameter {
		get { return true; }
	}
}

class TypeRef : MetadataEntry {

	AssemblyRef assembly_info;
	string qualified_name;
	string arguments_text;
	public TypeRef [] Arguments;

	public virtual int Kind {
		get { return 0; }
	}

	public bool HasArguments {
		get { return Arguments != null && Arguments.Length != 0; }
	}

	public virtual bool IsElementType {
		get { return false; }
	}

	public virtual bool IsArray {
		get { return false; }
	}

	public virtual bool IsGenericType {
		get { return false; }
	}

	public virtual bool IsByRef {
		get { return false; }
	}

	public virtual bool IsConstant {
		get { return false; }
	}

	public virtual bool IsPointer {
		get { return false; }
	}

	public virtual bool IsGenericParameter {
		get { return false; }
	}

	public virtual AssemblyRef AssemblyInfo {
		get { return assembly_info; }
		set { assembly_info = value; }
	}

	public override string Name {
		get { return base.Name + GetArgumentsText (); }
	}

	public virtual string QualifiedName {
		get {
			// Computed once; later changes to Name, Arguments or AssemblyInfo are not reflected.
			if (qualified_name == null) {
				if (AssemblyInfo == null)
					qualified_name = Name;
				else
					qualified_name = Name + ", " + AssemblyInfo.AssemblyName;
			}
			return qualified_name;
		}
	}

	public TypeRef ()
	{
	}

	public TypeRef (string name) : base (name)
	{
	}

	/// <summary>
	/// Each argument's qualified name sits in its own brackets inside one outer pair, for example
	/// arguments A from assembly X and B with no assembly give "[[A, X],[B]]". A null argument
	/// gives "[]".
	/// </summary>
	protected string FormatArguments (TypeRef [] arguments)
	{
		var builder = new StringBuilder ();
		builder.Append ("[");
		for (int i = 0; i < arguments.Length; i++) {
			TypeRef argument = arguments [i];
			if (i > 0)
				builder.Append (",");
			builder.Append ("[");
			if (argument != null)
				builder.Append (argument.QualifiedName);
			builder.Append ("]");
		}
		builder.Append ("]");
		return builder.ToString ();
	}

	string GetArgumentsText ()
	{
		if (arguments_text == null)
			arguments_text = HasArguments ? FormatArguments (Arguments) : "";
		return arguments_text;
	}
}

sealed class AssemblyRef {

	string assembly_name;

	public string AssemblyName {
		get { return assembly_name; }
	}

	public AssemblyRef (string assembly_name)
	{
		this.assembly_name = assembly_name;
	}
}

class MethodSignature : MetadataEntry {

	public int flags;
	public TypeRef [] ModifierTypes;
	public TypeRef [] ParameterTypes;
	public TypeRef ReturnType;

	/// <summary>
	/// Hides the integer Token with bit 0 of flags; the setter sets or clears only that bit.
	/// </summary>
	public new bool Token {
		get { return (flags & 1) == 1; }
		set {
			if (value) {
				flags |= 1;
				return;
			}
			flags &= ~1;
		}
	}

	/// <summary>
	/// Hides TableKind with bit 1 of flags, leaving bit 0 untouched.
	/// </summary>
	public new bool TableKind {
		get { return (flags & 2) == 2; }
		set {
			if (value) {
				flags |= 2;
				return;
			}
			flags &= ~2;
		}
	}

	public MethodSignature (string name) : base (name)
	{
	}
}

class MetadataEntry {

	string name;
	public TypeRef owner;
	int token;

	public int Token {
		get { return token; }
		set { token = value; }
	}

	public int TableKind {
		// The top 8 bits are the table and the low 24 bits are the row: 0x06000003 gives TableKind
		// 6 and RowIndex 3.
		get { return Token >> 24; }
	}

	public int RowIndex {
		get { return Token & 0xFFFFFF; }
	}

	public virtual string Name {
		get { return name; }
		set { name = value; }
	}

	public MetadataEntry ()
	{
		// An empty default lets TypeRef.Name append its argument text without a null base.
		this.name = "";
	}

	public MetadataEntry (string name)
	{
		this.name = name;
	}
}

sealed class ConfigEntry {

	int index;
	string label;
	byte [] payload;
	bool is_read_only;
	bool is_hidden;
	string comment;
	byte kind;

	public int Index {
		get { return index; }
		set { index = value; }
	}

	public string Label {
		get { return label; }
		set { label = value; }
	}

	public byte [] Payload {
		get { return payload; }
		set { payload = value; }
	}

	public bool IsReadOnly {
		get { return is_read_only; }
		set { is_read_only = value; }
	}

	public bool IsHidden {
		get { return is_hidden; }
		set { is_hidden = value; }
	}

	public bool HasKind {
		// A Kind of 0 counts as no kind set.
		get { return Kind != 0; }
	}

	public string Comment {
		get { return comment; }
		set { comment = value; }
	}

	public byte Kind {
		get { return kind; }
		set { kind = value; }
	}

	public ConfigEntry ()
	{
	}
}
