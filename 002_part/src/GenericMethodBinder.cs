/*
 * Chooses fields, methods and properties by exact type equality rather than by conversion. When
 * built with a non-empty type list, the binder accepts only generic method definitions whose
 * type-parameter count matches. It closes each one over those types before comparing return and
 * parameter types. Otherwise it accepts only non-generic methods, optionally filtered by return
 * type. It never converts or reorders arguments.
 */
using System;
using System.Reflection;

sealed class GenericMethodBinder : Binder {

	Type return_type;
	Type [] types;
	/// <summary>
	/// True only when the three-argument constructor received a non-empty array. It decides whether
	/// every method search accepts generic method definitions or non-generic methods, never both.
	/// </summary>
	bool is_generic;

	public GenericMethodBinder ()
	{
	}

	public GenericMethodBinder (Type return_type)
	{
		this.return_type = return_type;
	}

	public GenericMethodBinder (Type return_type, Type [] types)
	{
		this.return_type = return_type;
		this.types = types;
		this.is_generic = types != null && types.Length > 0;
	}

	public override FieldInfo BindToField (BindingFlags bindingAttr, FieldInfo [] match, object value, System.Globalization.CultureInfo culture)
	{
		for (int i = 0; i < match.Length; i++)
			if (match [i].FieldType.Equals (value.GetType ()))
				return match [i];

		return null;
	}

	public override MethodBase BindToMethod (BindingFlags bindingAttr, MethodBase [] match, ref object [] args, ParameterModifier [] modifiers, System.Globalization.CultureInfo culture, string [] names, out object state)
	{
		state = null;

		for (int i = 0; i < match.Length; i++) {
			MethodBase method = match [i];
			// Without a type list, generic method definitions are skipped here, so they are never
			// returned.
			if (is_generic != method.IsGenericMethodDefinition)
				continue;

			var parameters = method.GetParameters ();
			if (MatchesArguments (parameters, args))
				return method;
		}

		return null;
	}

	public override object ChangeType (object value, Type type, System.Globalization.CultureInfo culture)
	{
		try {
			// Only InvalidCastException becomes null; other exceptions from Convert.ChangeType
			// reach the caller.
			return Convert.ChangeType (value, type);
		} catch (InvalidCastException) {
			return null;
		}
	}

	public override void ReorderArgumentArray (ref object [] args, object state)
	{
	}

	public override MethodBase SelectMethod (BindingFlags bindingAttr, MethodBase [] match, Type [] types, ParameterModifier [] modifiers)
	{
		MethodBase matched = null;
		for (int i = 0; i < match.Length; i++) {
			MethodBase method = match [i];
			if (is_generic != method.IsGenericMethodDefinition)
				continue;

			// Checking the count first lets mismatched candidates be skipped cheaply; with one
			// type given, a two-parameter generic method is rejected here.
			if (is_generic && method.GetGenericArguments ().Length != this.types.Length)
				continue;

			MethodInfo generic_method = method as MethodInfo;
			if (generic_method != null) {
				if (is_generic) {
					try {
						// MakeGenericMethod throws when the types break a constraint, and such a
						// candidate is skipped. The later checks then compare the return and
						// parameter types of the closed method, after substitution.
						method = generic_method = generic_method.MakeGenericMethod (this.types);
					} catch (Exception) {
						continue;
					}
				}

				if (return_type != null && !generic_method.ReturnType.Equals (return_type))
					continue;
			}

			// Here types is the parameter-type list passed in, not the field used to close
			// generics.
			if (!MatchesSignature (method.GetParameters (), types))
				continue;

			matched = method;
			break;
		}

		return matched;
	}

	public override PropertyInfo SelectProperty (BindingFlags bindingAttr, PropertyInfo [] match, Type returnType, Type [] indexes, ParameterModifier [] modifiers)
	{
		for (int i = 0; i < match.Length; i++) {
			PropertyInfo property = match [i];
			if (property.PropertyType.Equals (returnType))
				if (MatchesSignature (property.GetIndexParameters (), indexes))
					return property;
		}
		return null;
	}

	private bool MatchesGenericParameterCount (MethodBase method)
	{
		if (method.GetGenericArguments ().Length != this.types.Length)
			return false;

		return true;
	}

	private bool MatchesArguments (ParameterInfo [] parameters, object [] arguments)
	{
		if (parameters.Length != arguments.Length)
			return false;

		for (int i = 0; i < parameters.Length; i++) {
			Type type = parameters [i].ParameterType;
			// A null argument matches any parameter that can hold null.
			if (arguments [i] == null ? type.IsValueType && Nullable.GetUnderlyingType (type) == null : !type.Equals (arguments [i].GetType ()))
				return false;
		}

		return true;
	}

	static bool MatchesSignature (ParameterInfo [] parameters, Type [] types)
	{
		if (parameters.Length != types.Length)
			return false;

		for (int i = 0; i < parameters.Length; i++)
			if (!parameters [i].ParameterType.Equals (types [i]))
				return false;

		return true;
	}
}
