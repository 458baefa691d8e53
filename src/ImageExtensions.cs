/*
 * SetColorRGBA：色と透明度をセットする
 * SetColorRGB：色だけをセットする
 * SetColorA：透明度だけセットする
 */

using UnityEngine;
using UnityEngine.UI;

public static class ImageExtensions
{
	//表示色
	public static void SetColorRGBA(this Image img , int r , int g , int b , int a)
	{
		// Int overloads take 0 to 255 and divide by 255f, so 128 becomes about 0.502; float
		// overloads pass 0 to 1 values unchanged.
		img.color = new Color(r / 255f , g / 255f , b / 255f , a / 255f);
	}
	
	public static void SetColorRGBA(this Image img , float r , float g , float b , float a)
	{
		img.color = new Color(r , g , b , a);
	}
	
	public static void SetColorRGB(this Image img , int r , int g , int b)
	{
		// Keeps the current alpha and replaces only the color channels; SetColorA does the
		// reverse.
		img.color = new Color(r / 255f , g / 255f , b / 255f , img.color.a);
	}
	
	public static void SetColorRGB(this Image img , float r , float g , float b)
	{
		img.color = new Color(r , g , b , img.color.a);
	}
	
	//透明度
	public static void SetColorA(this Image img , int a)
	{
		// Example: SetColorA(img, 255) gives alpha 1 with red, green and blue kept.
		img.color = new Color(img.color.r , img.color.g , img.color.b , a / 255f);
	}
	
	public static void SetColorA(this Image img , float a)
	{
		img.color = new Color(img.color.r , img.color.g , img.color.b , a);
	}
}
