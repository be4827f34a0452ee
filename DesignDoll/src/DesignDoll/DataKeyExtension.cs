namespace DesignDoll
{
	public static class DataKeyExtension
	{
		/// <summary>
		/// AllDataのキーからDataを取得
		/// </summary>
		public static Data GetData(this int dataKey)
		{
			return AllData.GetData(dataKey);
		}
	}
}
