using System;

namespace Scorpion.Lib
{
	/// <summary>
	/// Determines to which extent the marked symbol is implicitly accessed.
	/// </summary>
	[Flags]
	public enum ImplicitUseKindFlags
	{
		/// <summary>
		/// Default combines access, assignment and fixed-signature instantiation, so all three
		/// count as implicit use.
		/// </summary>
		Default = Access | Assign | InstantiatedWithFixedConstructorSignature,
		/// <summary>
		/// Only entity marked with attribute considered used.
		/// </summary>
		Access = 1,
		/// <summary>
		/// Indicates implicit assignment to a member.
		/// </summary>
		Assign = 2,
		/// <summary>
		/// Indicates implicit instantiation of a type with fixed constructor signature.
		/// That means any unused constructor parameters won’t be reported as such.
		/// </summary>
		InstantiatedWithFixedConstructorSignature = 4,
		/// <summary>
		/// Indicates implicit instantiation of a type.
		/// </summary>
		InstantiatedNoFixedConstructorSignature = 8,
	}

	/// <summary>
	/// Specify what is considered to be used implicitly when marked
	/// with <see cref="ImplicitUseKindFlags" /> or <see cref="ImplicitUseTargetFlags" />.
	/// </summary>
	[Flags]
	public enum ImplicitUseTargetFlags
	{
		/// <summary>
		/// Declared before Itself yet equal to it, so Default means only the marked entity itself.
		/// </summary>
		Default = Itself,
		Itself = 1,
		/// <summary>Members of entity marked with attribute are considered used.</summary>
		Members = 2,
		/// <summary> Entity marked with attribute and all its members considered used. </summary>
		WithMembers = Itself | Members,
	}

	/// <summary>
	/// Marks a method that raises PropertyChanged for the property named by its argument.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method)]
	public sealed class NotifyPropertyChangedInvocatorAttribute : Attribute
	{
	}
}
