/*
 * Deep-copies an object graph by writing it with BinaryFormatter to memory and reading it back;
 * also parses strings with a fallback default and converts a Rectangle to an Int32Rect.
 */
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using Microsoft.Xna.Framework;

namespace DesignDoll
{
	public static class DeepCopy
	{
		public static T CloneDeep<T>(this T target)
		{
			object ret = null;
			using (MemoryStream memStream = new MemoryStream())
			{
				BinaryFormatter binaryFormatter = new BinaryFormatter { SurrogateSelector = new XnaSurrogateSelector() };
				binaryFormatter.Serialize(memStream, target);
				// Rewinds the stream so Deserialize reads from the first byte written rather than
				// from the end.
				memStream.Position = 0;
				ret = binaryFormatter.Deserialize(memStream);
			}
			return (T)ret;
		}

		public static float floatParse(this string s, float Default)
		{
			float result = 0.0f;
			// TryParse uses the current culture and returns false for null or malformed text, so
			// "abc".floatParse(1f) gives 1.
			if (float.TryParse(s, out result) == false)
				return Default;
			else
				return result;
		}

		public static int intParse(this string s, int Default)
		{
			int result = 0;
			if (int.TryParse(s, out result) == false)
				return Default;
			else
				return result;
		}

		public static double doubleParse(this string s, double Default)
		{
			double result = 0;
			if (double.TryParse(s, out result) == false)
				return Default;
			else
				return result;
		}

		public static System.Windows.Int32Rect Int32RectParse(this Rectangle rect)
		{
			return new System.Windows.Int32Rect(rect.X, rect.Y, rect.Width, rect.Height);
		}
	}

}
