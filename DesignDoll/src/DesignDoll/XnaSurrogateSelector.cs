using System;
using System.Reflection;
using System.Runtime.Serialization;
using Microsoft.Xna.Framework;

namespace DesignDoll
{
	/// <summary>
	/// MonoGameの構造体(Vector3, Quaternion, Matrix, Color ...)は[Serializable]でないため、
	/// BinaryFormatterではインスタンスフィールドをそのまま書き出す
	/// </summary>
	public class XnaSurrogateSelector : ISurrogateSelector, ISerializationSurrogate
	{
		private ISurrogateSelector next;

		public void ChainSelector(ISurrogateSelector selector)
		{
			next = selector;
		}

		public ISurrogateSelector GetNextSelector()
		{
			return next;
		}

		public ISerializationSurrogate GetSurrogate(Type type, StreamingContext context, out ISurrogateSelector selector)
		{
			if (type.IsValueType && !type.IsSerializable && type.Assembly == typeof(Vector3).Assembly)
			{
				selector = this;
				return this;
			}
			selector = null;
			return next == null ? null : next.GetSurrogate(type, context, out selector);
		}

		private static FieldInfo[] Fields(Type type)
		{
			return type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
		}

		public void GetObjectData(object obj, SerializationInfo info, StreamingContext context)
		{
			foreach (FieldInfo f in Fields(obj.GetType()))
			{
				info.AddValue(f.Name, f.GetValue(obj), f.FieldType);
			}
		}

		public object SetObjectData(object obj, SerializationInfo info, StreamingContext context, ISurrogateSelector selector)
		{
			foreach (FieldInfo f in Fields(obj.GetType()))
			{
				f.SetValue(obj, info.GetValue(f.Name, f.FieldType));
			}
			return obj;
		}
	}
}
