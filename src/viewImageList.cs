/*
 * Parses a comma-separated file once into a shared list of back and front image records. Lookups
 * then scan that list in file order.
 */
using System.Collections.Generic;
using UnityEngine;


/// <summary>
/// 横長キャプチャー画像一覧
/// </summary>
public class viewImageList
{
    /// <summary>
    /// The single instance is created on first access, and the file is parsed only then.
    /// </summary>
    public  static  viewImageList   Instance
    {
        get
        {
            if (instance == null)
            {
                instance    = new viewImageList();
            }
            return  instance;
        }
    }

    private viewImageList()
    {
        string[]    lineList    = Utility.LOAD(__localizeCommon.FILENAME_image_list).Split('\n');
        foreach(string line in lineList)
        {
            string[]    itemList    = line.Split(',');
            // Rows with five or fewer fields, such as blank lines, are skipped. Only fields 0, 1
            // and 3 are read.
            if (itemList.Length <= 5)
                continue;
            viewImageListUnit   temp    = new viewImageListUnit();
            temp.actor  = itemList[0];
            temp.scene  = itemList[1];
            // For example, "a[R]b" gives back "a" and front "b". Without [R], the whole field
            // becomes the back image.
            string[]    fileList    = itemList[3].Replace("[R]", "\n").Split('\n');
            if (2 <= fileList.Length)
            {
                temp.backImage  = fileList[0];
                temp.frontImage = fileList[1];
            }
            else
            {
                temp.backImage  = itemList[3];
                temp.frontImage = string.Empty;
            }
            _list.Add(temp);
        }
    }

    /// <summary>
    /// 指定シーンの横長画像情報を抽出
    /// </summary>
    public  viewImageListUnit   getSceneImage(string actor, string scene)
    {
        foreach(viewImageListUnit item in _list)
        {
            if (item.actor.Equals(actor) == false)
                continue;
            // Scene matches by substring: the argument "s1" also matches an entry whose scene is
            // "s10".
            if (item.scene.IndexOf(scene) == -1)
                continue;
            return item;
        }
        actor   = localizeText.VIEWIMAGELIST_NO_SELECT;
        foreach(viewImageListUnit item in _list)
        {
            if (item.actor.Equals(actor) == false)
                continue;
            if (item.scene.IndexOf(scene) == -1)
                continue;
            return item;
        }
        // This record is returned when neither pass finds a match.
        return  new viewImageListUnit();
    }

    private static  viewImageList   instance    = null;
    private List<viewImageListUnit> _list       = new List<viewImageListUnit>();
}
