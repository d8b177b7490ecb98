/*
 * Resources からの非同期読み込みと、その結果の取り出し。
 */
using UnityEngine;

public class ResourceUtility
{
	private static ResourceUtility _instance = null;
	public static ResourceUtility Instance
	{
		get
		{
			if (null == _instance)
			{
				_instance = new ResourceUtility();
			}
			return _instance;
		}
	}

	public ResourceRequest LoadResourceAsync<T>(string path) where T : Object
	{
		// Returns at once. The asset can be read through getAssets once the request is done.
		return Resources.LoadAsync<T>(path);
	}

	/// <summary>読み込み済みのアセット（型が違えば null）</summary>
	public T getAssets<T>(AsyncOperation operation) where T : Object
	{
		// The cast throws if the operation is not a ResourceRequest.
		return ((ResourceRequest)operation).asset as T;
	}
}
