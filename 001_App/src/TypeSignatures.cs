using System;
using System.Reflection;

namespace App
{
	internal sealed class ReflectionBinder : System.Reflection.Binder
	{
		private System.Type returnType;

		private System.Type[] genericArguments;

		private bool isGeneric;

		public ReflectionBinder()
		{
		}

		public ReflectionBinder(System.Type returnType)
		{
			this.returnType = returnType;
		}

		public ReflectionBinder(System.Type returnType, System.Type[] genericArguments)
		{
			this.returnType = returnType;
			this.genericArguments = genericArguments;
			// A null or empty argument array makes the binder non-generic, so it then matches only
			// non-generic methods.
			this.isGeneric = (genericArguments != null && genericArguments.Length != 0);
		}

		public override System.Reflection.FieldInfo BindToField(System.Reflection.BindingFlags bindingAttr, System.Reflection.FieldInfo[] match, object value, System.Globalization.CultureInfo culture)
		{
			for (int i = 0; i < match.Length; i++)
			{
				System.Reflection.FieldInfo fieldInfo = match[i];
				if (fieldInfo.FieldType.Equals(value.GetType()))
				{
					return fieldInfo;
				}
			}
			return null;
		}

		public override System.Reflection.MethodBase BindToMethod(System.Reflection.BindingFlags bindingAttr, System.Reflection.MethodBase[] match, ref object[] args, System.Reflection.ParameterModifier[] modifiers, System.Globalization.CultureInfo culture, string[] names, out object state)
		{
			state = null;
			for (int i = 0; i < match.Length; i++)
			{
				System.Reflection.MethodBase methodBase = match[i];
				if (this.isGeneric == methodBase.IsGenericMethodDefinition)
				{
					System.Reflection.ParameterInfo[] parameters = methodBase.GetParameters();
					// Arguments are matched by their exact runtime type, so a derived-type
					// argument does not select a base-type parameter. A null entry in args matches
					// any parameter that can hold null.
					if (this.ArgumentsMatch(parameters, args))
					{
						return methodBase;
					}
				}
			}
			return null;
		}

		public override object ChangeType(object value, System.Type type, System.Globalization.CultureInfo culture)
		{
			try
			{
				// Only InvalidCastException is mapped to null. FormatException or
				// OverflowException from Convert.ChangeType still propagate.
				return System.Convert.ChangeType(value, type);
			}
			catch (System.InvalidCastException)
			{
				return null;
			}
		}

		/// <summary>
		/// The state returned by BindToMethod is always null, so there is never an order to
		/// restore.
		/// </summary>
		public override void ReorderArgumentArray(ref object[] args, object state)
		{
		}

		public override System.Reflection.MethodBase SelectMethod(System.Reflection.BindingFlags bindingAttr, System.Reflection.MethodBase[] match, System.Type[] types, System.Reflection.ParameterModifier[] modifiers)
		{
			for (int i = 0; i < match.Length; i++)
			{
				System.Reflection.MethodBase methodBase = match[i];
				// A generic binder only accepts generic method definitions, and a non-generic
				// binder only accepts non-generic methods. The arity must also equal the number of
				// supplied arguments before MakeGenericMethod is tried.
				if (this.isGeneric != methodBase.IsGenericMethodDefinition)
				{
					continue;
				}
				if (this.isGeneric && methodBase.GetGenericArguments().Length != this.genericArguments.Length)
				{
					continue;
				}
				System.Reflection.MethodInfo methodInfo = methodBase as System.Reflection.MethodInfo;
				if (methodInfo != null)
				{
					if (this.isGeneric)
					{
						try
						{
							// The candidate is closed over the stored arguments before the return
							// and parameter types are compared, so those comparisons see concrete
							// types. A constraint violation throws, and that candidate is skipped.
							methodBase = methodInfo = methodInfo.MakeGenericMethod(this.genericArguments);
						}
						catch (System.Exception)
						{
							continue;
						}
					}
					// The return type is checked only for MethodInfo candidates. Constructors pass
					// on parameter types alone.
					if (this.returnType != null && !methodInfo.ReturnType.Equals(this.returnType))
					{
						continue;
					}
				}
				// Parameter types must match exactly in count and order. No widening or
				// assignability is considered, and the first match in array order wins.
				if (ParameterTypesMatch(methodBase.GetParameters(), types))
				{
					return methodBase;
				}
			}
			return null;
		}

		public override System.Reflection.PropertyInfo SelectProperty(System.Reflection.BindingFlags bindingAttr, System.Reflection.PropertyInfo[] match, System.Type returnType, System.Type[] indexes, System.Reflection.ParameterModifier[] modifiers)
		{
			for (int i = 0; i < match.Length; i++)
			{
				System.Reflection.PropertyInfo propertyInfo = match[i];
				if (propertyInfo.PropertyType.Equals(returnType) && ParameterTypesMatch(propertyInfo.GetIndexParameters(), indexes))
				{
					return propertyInfo;
				}
			}
			return null;
		}

		private bool ArgumentsMatch(System.Reflection.ParameterInfo[] parameters, object[] args)
		{
			if (parameters.Length != args.Length)
			{
				return false;
			}
			for (int i = 0; i < parameters.Length; i++)
			{
				System.Type parameterType = parameters[i].ParameterType;
				if (args[i] == null ? parameterType.IsValueType && System.Nullable.GetUnderlyingType(parameterType) == null : !parameterType.Equals(args[i].GetType()))
				{
					return false;
				}
			}
			return true;
		}

		private static bool ParameterTypesMatch(System.Reflection.ParameterInfo[] parameters, System.Type[] types)
		{
			if (parameters.Length != types.Length)
			{
				return false;
			}
			for (int i = 0; i < parameters.Length; i++)
			{
				if (!parameters[i].ParameterType.Equals(types[i]))
				{
					return false;
				}
			}
			return true;
		}
	}
	internal sealed class ArrayType : ElementType
	{
		private int rank;

		private string rankSuffix;

		public int Rank
		{
			get
			{
				return rank;
			}
		}

		public override int Kind
		{
			get
			{
				return 4;
			}
		}

		public override bool IsArray
		{
			get
			{
				return true;
			}
		}

		public ArrayType(TypeSignature elementType, int rank) : base(elementType)
		{
			this.rank = rank;
		}

		public override string Name
		{
			get
			{
				return base.Name + BuildRankSuffix();
			}
		}

		/// <summary>
		/// The suffix is built once and cached. A rank of n gives n-1 commas, so rank 1 gives "[]"
		/// and rank 2 gives "[,]". The rank must not change after the first Name read.
		/// </summary>
		private string BuildRankSuffix()
		{
			if (rankSuffix == null)
			{
				System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
				stringBuilder.Append("[");
				for (int i = 0; i < rank; i++)
				{
					if (i < rank - 1)
					{
						stringBuilder.Append(",");
					}
				}
				stringBuilder.Append("]");
				rankSuffix = stringBuilder.ToString();
			}
			return rankSuffix;
		}
	}
	internal sealed class GenericParameterType : TypeSignature
	{
		private object scope;

		private int position;

		public object Scope
		{
			get
			{
				return scope;
			}
			set
			{
				scope = value;
			}
		}

		public int Position
		{
			get
			{
				return position;
			}
			set
			{
				position = value;
			}
		}

		public override int Kind
		{
			get
			{
				return 1;
			}
		}

		public override bool IsGenericParameter
		{
			get
			{
				return true;
			}
		}

		public GenericParameterType(string name) : base(name)
		{
		}
	}
	internal sealed class ConstantType : TypeSignature
	{
		private int value;

		public int Value
		{
			get
			{
				return this.value;
			}
			set
			{
				this.value = value;
			}
		}

		public ConstantType(int value)
		{
			Value = value;
		}

		public override bool IsConstant
		{
			get
			{
				return true;
			}
		}

		internal static int MapElementCode(int code)
		{
			switch (code)
			{
				case 118:
					return -256;
				case 119:
					return -28;
				case 127:
					return 2;
				case 131:
					return 240;
				case 136:
					return -7;
				default:
					return -1;
			}
		}
	}
	internal sealed class GenericInstanceType : ElementType
	{
		private string argumentsSuffix;

		public TypeSignature[] TypeArguments;

		public override int Kind
		{
			get
			{
				return 2;
			}
		}

		public override bool IsGenericInstance
		{
			get
			{
				return true;
			}
		}

		public bool HasTypeArguments
		{
			get
			{
				return this.TypeArguments != null && this.TypeArguments.Length != 0;
			}
		}

		public GenericInstanceType(TypeSignature elementType) : base(elementType)
		{
		}

		public override string Name
		{
			get
			{
				return base.Name + this.GetArgumentsSuffix();
			}
		}

		private string GetArgumentsSuffix()
		{
			if (argumentsSuffix == null)
			{
				// This is cached on first read, so TypeArguments set after Name was first read are
				// not reflected. No arguments give an empty suffix.
				argumentsSuffix = this.HasTypeArguments ? this.FormatArguments(TypeArguments) : "";
			}
			return argumentsSuffix;
		}
	}
	internal sealed class ByRefType : ElementType
	{
		public override int Kind
		{
			get
			{
				return 5;
			}
		}

		public override bool IsByRef
		{
			get
			{
				return true;
			}
		}

		public ByRefType(TypeSignature elementType) : base(elementType)
		{
		}

		public override string Name
		{
			get
			{
				return base.Name + "&";
			}
		}

		internal static int MapByRefCode(int code)
		{
			switch (code)
			{
				case 151:
					return -49;
				case 157:
					return -53;
				case 160:
					return -58;
				case 162:
					return -62;
				case 163:
					return -9;
				case 165:
					return -59;
				case 167:
					return 20;
				case 168:
					return 23;
				case 169:
					return 63;
				case 170:
					return -44;
				case 172:
					return 25;
				case 173:
					return 54;
				case 176:
					return -46;
				default:
					return -1;
			}
		}
	}
	internal sealed class PointerType : ElementType
	{
		public PointerType(TypeSignature elementType) : base(elementType)
		{
		}

		public override int Kind
		{
			get
			{
				return 3;
			}
		}

		public override bool IsPointer
		{
			get
			{
				return true;
			}
		}

		public override string Name
		{
			get
			{
				return base.Name + "*";
			}
		}
	}
	internal abstract class ElementType : TypeSignature
	{
		private TypeSignature elementType;

		public TypeSignature Element
		{
			get
			{
				return elementType;
			}
			set
			{
				elementType = value;
			}
		}

		public override string Name
		{
			get
			{
				TypeSignature signature = Element;
				if (signature == null)
				{
					return null;
				}
				return signature.Name;
			}
		}

		public override bool IsElementType
		{
			get
			{
				return true;
			}
		}

		public override string AssemblyQualifiedName
		{
			get
			{
				// Unlike the base class, this is not cached, because Name is derived from the
				// element type.
				if (Assembly != null)
				{
					return this.Name + ", " + Assembly.Name;
				}
				return this.Name;
			}
		}

		public override AssemblyReference Assembly
		{
			get
			{
				return Element?.Assembly;
			}
			set
			{
				// This writes through to the element signature and throws if there is none.
				Element.Assembly = value;
			}
		}

		internal ElementType(TypeSignature elementType)
		{
			Element = elementType;
		}
	}
	internal class TypeSignature : MetadataEntity
	{
		private AssemblyReference assembly;

		private string assemblyQualifiedName;

		public TypeSignature[] GenericArguments;

		public virtual int Kind
		{
			get
			{
				return 0;
			}
		}

		public bool HasGenericArguments
		{
			get
			{
				return this.GenericArguments != null && this.GenericArguments.Length != 0;
			}
		}

		public virtual bool IsElementType
		{
			get
			{
				return false;
			}
		}

		public virtual bool IsArray
		{
			get
			{
				return false;
			}
		}

		public virtual bool IsGenericInstance
		{
			get
			{
				return false;
			}
		}

		public virtual bool IsByRef
		{
			get
			{
				return false;
			}
		}

		public virtual bool IsGenericParameter
		{
			get
			{
				return false;
			}
		}

		public virtual bool IsPointer
		{
			get
			{
				return false;
			}
		}

		public virtual bool IsConstant
		{
			get
			{
				return false;
			}
		}

		public virtual AssemblyReference Assembly
		{
			get
			{
				return assembly;
			}
			set
			{
				assembly = value;
			}
		}

		public override string Name
		{
			get
			{
				return base.Name;
			}
		}

		public virtual string AssemblyQualifiedName
		{
			get
			{
				// This is computed once from base.Name. Later changes to Name or Assembly are not
				// picked up.
				if (assemblyQualifiedName == null)
				{
					if (Assembly == null)
					{
						assemblyQualifiedName = base.Name;
					}
					else
					{
						assemblyQualifiedName = base.Name + ", " + Assembly.Name;
					}
				}
				return assemblyQualifiedName;
			}
		}

		public TypeSignature()
		{
		}

		public TypeSignature(string name) : base(name)
		{
		}

		/// <summary>
		/// Each argument is wrapped in its own brackets with its assembly-qualified name, as
		/// Type.GetType expects. For two arguments the result is "[[A, asm],[B, asm]]". A null
		/// argument gives "[]".
		/// </summary>
		protected string FormatArguments(TypeSignature[] arguments)
		{
			System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
			stringBuilder.Append("[");
			for (int i = 0; i < arguments.Length; i++)
			{
				TypeSignature argument = arguments[i];
				if (i > 0)
				{
					stringBuilder.Append(",");
				}
				stringBuilder.Append("[");
				if (argument != null)
				{
					stringBuilder.Append(argument.AssemblyQualifiedName);
				}
				stringBuilder.Append("]");
			}
			stringBuilder.Append("]");
			return stringBuilder.ToString();
		}
	}
	internal sealed class AssemblyReference
	{
		private string name;

		public string Name
		{
			get
			{
				return name;
			}
		}

		public AssemblyReference(string name)
		{
			this.name = name;
		}
	}
	internal sealed class MetadataRow
	{
		public int Flags;

		public int Index;

		public int Size;

		public int Length;

		public int Offset;

		public TypeSignature Signature;

		public int Position;
	}
	internal class TypeDefinition : MetadataEntity
	{
		public int flags;

		public TypeSignature[] interfaces;

		public TypeSignature[] typeArguments;

		public TypeSignature baseType;

		public bool Token
		{
			get
			{
				return (flags & 1) == 1;
			}
			set
			{
				if (value)
				{
					flags |= 1;
				}
				else
				{
					// -2 is ~1, which clears only bit 0. -3 below is ~2, which clears only bit 1.
					flags &= -2;
				}
			}
		}

		public bool TableKind
		{
			get
			{
				return (flags & 2) == 2;
			}
			set
			{
				if (value)
				{
					flags |= 2;
				}
				else
				{
					flags &= -3;
				}
			}
		}

		public TypeDefinition(string name) : base(name)
		{
		}
	}
	internal class MetadataEntity
	{
		private string name;

		public TypeSignature Owner;

		private int token;

		public int Token
		{
			get
			{
				return token;
			}
			set
			{
				token = value;
			}
		}

		public int TableKind
		{
			get
			{
				// The top byte of a metadata token is the table kind and the low 24 bits are the
				// row. For 0x02000005 the kind is 2 and the row is 5.
				return Token >> 24;
			}
		}

		public int RowIndex
		{
			get
			{
				return this.Token & 16777215;
			}
		}

		public virtual string Name
		{
			get
			{
				return name;
			}
			set
			{
				name = value;
			}
		}

		public MetadataEntity()
		{
			name = "";
		}

		public MetadataEntity(string name)
		{
			this.name = name;
		}
	}
	internal sealed class EntityRecord
	{
		private int token;

		private string name;

		private byte[] blob;

		private bool isPublic;

		private bool isStatic;

		private string value;

		private byte kind;

		public int Token
		{
			get
			{
				return token;
			}
			set
			{
				token = value;
			}
		}

		public string Name
		{
			get
			{
				return name;
			}
			set
			{
				name = value;
			}
		}

		public byte[] Blob
		{
			get
			{
				return blob;
			}
			set
			{
				blob = value;
			}
		}

		public bool IsPublic
		{
			get
			{
				return isPublic;
			}
			set
			{
				isPublic = value;
			}
		}

		public bool IsStatic
		{
			get
			{
				return isStatic;
			}
			set
			{
				isStatic = value;
			}
		}

		public bool HasKind
		{
			get
			{
				return this.Kind != 0;
			}
		}

		public string Value
		{
			get
			{
				return this.value;
			}
			set
			{
				this.value = value;
			}
		}

		public byte Kind
		{
			get
			{
				return kind;
			}
			set
			{
				kind = value;
			}
		}
	}
	internal sealed class TypeResolver
	{
		private static System.Reflection.Module module;

		private static System.ModuleHandle moduleHandle;

		static TypeResolver()
		{
			// The handler is registered before any type is resolved, so a request for the assembly
			// returned by OnAssemblyResolve is answered from the already loaded assembly.
			System.AppDomain.CurrentDomain.AssemblyResolve += new System.ResolveEventHandler(TypeResolver.OnAssemblyResolve);
			module = typeof(TypeResolver).Assembly.ManifestModule;
			moduleHandle = module.ModuleHandle;
		}

		internal static System.Type ResolveType(TypeSignature signature, GenericContext context = null)
		{
			System.Type type = null;
			// Kind is virtual here, so a nonzero value marks a composed signature (generic
			// instance 2, generic parameter 1, array 4, by-ref 5, pointer 3) that is built from
			// its parts. Zero marks a plain named or token-backed type.
			if (signature.Kind != 0)
			{
				if (signature.IsGenericInstance)
				{
					GenericInstanceType genericInstance = (GenericInstanceType)signature;
					type = TypeResolver.ResolveType(genericInstance.Element, context).MakeGenericType(TypeResolver.ResolveTypes(genericInstance.TypeArguments, context));
				}
				else if (signature.IsGenericParameter)
				{
					// A generic parameter can only be resolved inside a generic context, so there
					// is no fallback when none is supplied.
					if (context == null || context.Method == null)
					{
						throw new System.InvalidOperationException(string.Format("babel e8 {0}", signature.AssemblyQualifiedName));
					}
					GenericParameterType genericParameter = (GenericParameterType)signature;
					// The parameter's Scope decides where it is looked up. A TypeSignature selects the
					// declaring type's generic arguments, and a TypeDefinition selects the method's
					// own. Position is the index into that list. If Scope is neither, type stays null.
					if (genericParameter.Scope is TypeSignature)
					{
						type = context.Method.DeclaringType.GetGenericArguments()[genericParameter.Position];
					}
					else if (genericParameter.Scope is TypeDefinition)
					{
						type = context.Method.GetGenericArguments()[genericParameter.Position];
					}
				}
				else if (signature.IsArray)
				{
					ArrayType arrayType = (ArrayType)signature;
					type = TypeResolver.ResolveType(arrayType.Element, context);
					// MakeArrayType(1) would produce a multi-dimensional array of rank 1 (T[*])
					// rather than a vector (T[]), so rank 1 must use the parameterless overload.
					if (arrayType.Rank > 1)
					{
						type = type.MakeArrayType(arrayType.Rank);
					}
					else
					{
						type = type.MakeArrayType();
					}
				}
				else if (signature.IsByRef)
				{
					type = TypeResolver.ResolveType(((ByRefType)signature).Element, context).MakeByRefType();
				}
				else if (signature.IsPointer)
				{
					type = TypeResolver.ResolveType(((PointerType)signature).Element, context).MakePointerType();
				}
			}
			else if (signature.Token == 0)
			{
				type = TypeResolver.ResolveNamedType(signature);
			}
			else
			{
				// Nonzero tokens are resolved against this assembly's manifest module only, so a
				// token taken from another module would resolve to the wrong type or fail.
				type = System.Type.GetTypeFromHandle(moduleHandle.ResolveTypeHandle(signature.Token));
			}
			return type;
		}

		internal static System.Type ResolveNamedType(TypeSignature signature)
		{
			// The assembly-qualified name is tried first. The bare name is the fallback, which
			// Type.GetType only finds in the calling assembly or mscorlib.
			System.Type type = System.Type.GetType(signature.AssemblyQualifiedName);
			if (type == null)
			{
				type = System.Type.GetType(signature.Name);
				if (type == null)
				{
					// The module's global type is allowed to fail lookup, and the method then
					// returns null instead of throwing.
					if (signature.Name != "<Module>")
					{
						throw new System.InvalidOperationException(string.Format("babel e9 {0}", signature.AssemblyQualifiedName));
					}
				}
			}
			return type;
		}

		internal static System.Type[] ResolveTypes(TypeSignature[] signatures, GenericContext context = null)
		{
			System.Type[] array = new System.Type[signatures.Length];
			for (int i = 0; i < signatures.Length; i++)
			{
				array[i] = TypeResolver.ResolveType(signatures[i], context);
			}
			return array;
		}

		/// <summary>
		/// Each element must be non-null, or reading TypeHandle throws.
		/// </summary>
		internal static System.RuntimeTypeHandle[] GetTypeHandles(System.Type[] types)
		{
			System.RuntimeTypeHandle[] array = new System.RuntimeTypeHandle[types.Length];
			for (int i = 0; i < types.Length; i++)
			{
				array[i] = types[i].TypeHandle;
			}
			return array;
		}

		private static System.Reflection.Assembly OnAssemblyResolve(object sender, System.ResolveEventArgs args)
		{
			System.Reflection.Assembly assembly = typeof(TypeResolver).Assembly;
			// Only an exact full-name match is answered. Returning null lets other handlers or
			// normal probing deal with every other request.
			if (args.Name == assembly.FullName)
			{
				return assembly;
			}
			return null;
		}
	}
}
