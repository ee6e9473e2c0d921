using UnityEngine;

namespace Union.Scatter
{
  public class ScUnitStats : MonoBehaviour
  {
    public float[] PixelDensityForSize;
    public float PixelDensityStepForSize = 1.4f;
    public float PixelDensityMinForSize = 16f;
    public float PixelDensityMaxForSize = 1024f;

    public void PrintStats()
    {
      int[] numArray;
      float[] numArray1;
      int length1;
      if (PixelDensityForSize.Length > 0)
      {
        length1 = PixelDensityForSize.Length + 1;
        numArray1 = new float[length1 + 1];
        numArray = new int[length1];
        for (int index = 0; index < numArray.Length; ++index)
        {
          if (index == 0)
          {
            numArray1[index] = 0.0f;
          }
          else
          {
            numArray1[index] = PixelDensityForSize[index - 1];
          }
          numArray[index] = 0;
        }
      }
      else
      {
        length1 = 1;
        for (float pixelDensityMinForSize = PixelDensityMinForSize; pixelDensityMinForSize <= (double)PixelDensityMaxForSize; pixelDensityMinForSize *= PixelDensityStepForSize)
        {
          ++length1;
        }

        numArray = new int[length1];
        numArray1 = new float[length1 + 1];
        float pixelDensityMinForSize1 = PixelDensityMinForSize;
        for (int index = 0; index < length1; ++index)
        {
          if (index == 0)
          {
            numArray1[index] = 0.0f;
          }
          else
          {
            numArray1[index] = pixelDensityMinForSize1;
          }

          numArray[index] = 0;
          pixelDensityMinForSize1 *= PixelDensityStepForSize;
        }
      }
      numArray1[length1] = PixelDensityMaxForSize * 100f;
      ScUnit[] componentsInChildren = GetComponentsInChildren<ScUnit>(true);
      foreach (ScUnit scUnit in componentsInChildren)
      {
        float alphaMapWidth = scUnit.AlphaMapWidth;
        float alphaMapHeight = scUnit.AlphaMapHeight;
        if (alphaMapWidth <= 0.0 && alphaMapHeight <= 0.0)
        {
          continue;
        }
        float num2 = alphaMapWidth > alphaMapHeight ? alphaMapWidth : alphaMapHeight;
        if (scUnit.AlphaMapDivider > 1)
        {
          num2 *= scUnit.AlphaMapDivider;
        }
        float num3 = numArray1[0];
        for (int index = 0; index < length1; ++index)
        {
          float num4 = numArray1[index + 1];
          if (num2 >= num3 && num2 < num4)
          {
            ++numArray[index];
          }
          num3 = num4;
        }
      }
      Debug.Log(("Size ranges of units:" + componentsInChildren.Length));
      float num5 = numArray1[0];
      for (int index = 0; index < length1; ++index)
      {
        float num4 = numArray1[index + 1];
        int num6 = numArray[index];
        int percent = componentsInChildren.Length > 0 ? num6 * 100 / componentsInChildren.Length : 0;
        Debug.Log((object)("S:" + (int)num5 + " - " + (int)num4 + ": " + num6 + " > " + (object)percent + "%"));
        num5 = num4;
      }
    }
  }
}
