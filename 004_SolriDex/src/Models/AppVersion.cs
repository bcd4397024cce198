/*
 * Represents a three-part Major.Minor.Hotfix version, parsed from a dotted string or set field by
 * field, and compares versions part by part. Equality and hashing use all three numbers. The
 * ordering operators compare Major first, then Minor, then Hotfix. Current builds a fresh instance
 * from the app configuration string on every read.
 */
using System;

namespace SolriDex.Models
{
	public class AppVersion : IEquatable<AppVersion>
	{
		public AppVersion()
		{
		}

		/// <summary>
		/// Parses into a temporary instance and copies its three numbers, since a class constructor
		/// cannot replace this.
		/// </summary>
		public AppVersion(string versionString)
		{
			var clone = ParseVersionString(versionString);
			Major = clone.Major;
			Minor = clone.Minor;
			Hotfix = clone.Hotfix;
		}

        private static AppVersion ParseVersionString(string versionString)
        {
			var splitted = versionString.Split('.');
			if(splitted.Length < 3)
            {
				return new AppVersion();
            }
			else
				return new AppVersion
				{
					Major = Convert.ToInt32(splitted[0]),
					Minor = Convert.ToInt32(splitted[1]),
					Hotfix = Convert.ToInt32(splitted[2])
				};
        }

        public int Major { get; set; }
		public int Minor { get; set; }
		public int Hotfix { get; set; }

		/// <summary>
		/// Only 0.0.0, what a missing or short version string gives, is invalid; "2.0.0" is valid.
		/// </summary>
		public bool Valid => Major != 0 || Minor != 0 || Hotfix != 0;

		public override string ToString()
		{
			return $"{Major}.{Minor}.{Hotfix}";
		}

		public override bool Equals(object obj)
		{
			return Equals(obj as AppVersion);
		}

		public bool Equals(AppVersion other)
		{
			return !ReferenceEquals(other, null) &&
					Major == other.Major &&
					Minor == other.Minor &&
					Hotfix == other.Hotfix && Valid == other.Valid;
		}

		/// <summary>
		/// Mixes the same fields that Equals compares, so equal versions hash equally.
		/// </summary>
		public override int GetHashCode()
		{
			var hashCode = -1559737768;
			hashCode = hashCode * -1521134295 + Major.GetHashCode();
			hashCode = hashCode * -1521134295 + Minor.GetHashCode();
			hashCode = hashCode * -1521134295 + Hotfix.GetHashCode();
			hashCode = hashCode * -1521134295 + Valid.GetHashCode();
			return hashCode;
		}

		public static AppVersion Current => new AppVersion(App.AppConfig.AppVersion);

		/// <summary>
		/// Both operands must be non-null, because their fields are read directly.
		/// </summary>
		public static bool operator !=(AppVersion left, AppVersion right)
		{
			return left.Major != right.Major ||
				left.Minor != right.Minor ||
				left.Hotfix != right.Hotfix;
		}

		public static bool operator ==(AppVersion left, AppVersion right)
		{
			return left.Major == right.Major
				&& left.Minor == right.Minor
				&& left.Hotfix == right.Hotfix;
		}

		public static bool operator >(AppVersion left, AppVersion right)
		{            
			// Major decides first, then Minor on a tie, then Hotfix: 1.3.0 > 1.2.9 because Minor 3
			// > 2, and Hotfix is never reached.
			if (left.Major > right.Major || (left.Major == right.Major && left.Minor > right.Minor) || (left.Major == right.Major && left.Minor == right.Minor && left.Hotfix>right.Hotfix))
			{
				return true;
			}
			return false;

		}

		public static bool operator <(AppVersion left, AppVersion right)
		{			
				if (left.Major < right.Major || (left.Major == right.Major && left.Minor < right.Minor) || (left.Major == right.Major && left.Minor == right.Minor && left.Hotfix < right.Hotfix))
				{
					return true;
				}
				return false;
			
		}

		/// <summary>
		/// Built from == and &gt;, so 1.2.3 &gt;= 1.2.3 is true through ==.
		/// </summary>
		public static bool operator >=(AppVersion left, AppVersion right)
		{
			return left == right || left > right;
		}

		public static bool operator <=(AppVersion left, AppVersion right)
		{
			return left == right || left < right;
		}
	}
}
