/*
 * Picks a quality level from 0 to 5 by comparing the GPU pixel fill rate against thresholds scaled
 * from the screen size, estimating the fill rate from shader level, CPU count and graphics memory
 * when Unity reports a negative value.
 */
using UnityEngine;

public class AutoDetectGraphicPerformance {
	
	public static int getAutoChooseQualityLevel(){
		int shaderLevel = SystemInfo.graphicsShaderLevel;
		int pixelFillrate = SystemInfo.graphicsPixelFillrate;
		int memorySize = SystemInfo.graphicsMemorySize;
		int cpuCount = SystemInfo.processorCount;
		if (pixelFillrate<0) {
			if (shaderLevel<10) {
				pixelFillrate = 1000;
			} else if (shaderLevel<20) {
				pixelFillrate = 1300;
			} else if (shaderLevel<30) {
				pixelFillrate = 2000;
			} else
				pixelFillrate = 3000;
			if (cpuCount>=6) {
				pixelFillrate *= 3;
			} else if (cpuCount>=3) {
				pixelFillrate *=2;
			}
			if (memorySize>=512) {
				pixelFillrate *=2;
			} else if (memorySize<=128) {
				pixelFillrate /= 2;
			}
		}
		int width = Screen.width;
		int height = Screen.height;
		
		float reqPixel = (width*height+120000) * 0.00003f;
		float[] qCoefs = new float[]{5, 30, 80, 160, 600, 960};
		
		Debug.Log (""+pixelFillrate+", "+(reqPixel*qCoefs[5]));
		int i = 0;
		// At 1920x1080, reqPixel is 65.8, which gives thresholds of about 1974, 5265, 10529, 39485
		// and 63176; an estimated 12000 (3000, doubled for 4 CPUs and doubled for 1024 MB) passes
		// three of them and returns 3.
		for (;i<5 && pixelFillrate > reqPixel * qCoefs[i+1]; ++i);
		return i;
	}
}
