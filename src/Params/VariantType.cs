using System;
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Expressions;
using Grasshopper.Kernel.Types;
using System.Reflection;
using System.Windows.Forms;

namespace Welredex.Data.Params
{
	/// <summary>
	/// Goo wrapper around an expression variant. It is valid only while Value is not null.
	/// </summary>
	public class VariantType : GH_Goo<GH_Variant>
	{
		public override bool IsValid
		{
			get
			{
				return Value != null;
			}
		}

		public override string TypeDescription
		{
			get
			{
				return "Variant type used in Grasshopper expressions";
			}
		}

		public override string TypeName
		{
			get
			{
				return "Variant";
			}
		}

		public VariantType() { }

		/// <summary>
		/// Stores a duplicate, so later changes to the argument do not reach this instance. Null
		/// stays null.
		/// </summary>
		public VariantType(GH_Variant var)
		{
			if (var == null)
			{
				Value = null;
			}
			else Value = var.Duplicate();
		}

		/// <summary>
		/// The argument must not be null, because its Value is read before the call goes on.
		/// </summary>
		public VariantType(VariantType var) : this(var.Value) { }

		/// <summary>
		/// Duplicate this type
		/// </summary>
		/// <returns>Duplicate of the type</returns>
		public override IGH_Goo Duplicate()
		{
			return DuplicateVariant();
		}

		/// <summary>
		/// Duplicate this type
		/// </summary>
		/// <returns></returns>
		public VariantType DuplicateVariant()
		{
			return new VariantType(this);
		}

		/// <summary>
		/// Convert this value to a string
		/// </summary>
		/// <returns>String representation of the value in this object</returns>
		public override string ToString()
		{
			string s;
			// Prints "Null" when empty, otherwise the variant type, a colon, and the value.
			if (Value == null) s = "Null";
			else s = string.Format("{0}: {1}", this.Value.Type, this.Value.ToString());

			return s;
		}

		/// <summary>
		/// Casts from source to this type of object.
		/// </summary>
		/// <param name="source">Value to cast from.</param>
		/// <returns>True on success, false on failure.</returns>
		public override bool CastFrom(object source)
		{
			GH_Variant var = GH_Convert.ToVariant(source);

			// Returns false when the source cannot be converted. Value is then left unchanged.
			if (var == null)
				return false;

			// Stored as returned by the conversion, without duplicating.
			Value = var;
			return true;
		}

		/// <summary>
		/// Cast this type to something else.
		/// </summary>
		/// <typeparam name="T">Type to cast to.</typeparam>
		/// <param name="target">Type cast to.</param>
		/// <returns>True on success, false on failure.</returns>
		public override bool CastTo<T>(ref T target)
		{
			// Succeeds for GH_Variant and any type it can be assigned to, such as object. The
			// target gets the same instance, or null when empty, and true is still returned.
			if (typeof(T).IsAssignableFrom(typeof(GH_Variant)))
			{
				target = (T)(object)Value;
				return true;
			}
			else return false;
		}
	}
}
