/*
 * Builds one transform per integer cell of a square grid centred on the origin, taking one
 * coordinate from a noise image sample; the default area of 1900 gives x and z from -950 to 949,
 * so 3,610,000 transforms.
 */
using Godot;
using System.Collections.Generic;

public partial class GrassController : Node {
   public Image noiseTexture;
   public Transform3D[] GenerateGrassTransforms(NoiseTexture2D noise, float density = 4f, int area=1900){
        List<Transform3D> answer = new();

        noiseTexture = noise.GetImage();
        
        for (int z = -area / 2; z < area / 2; z++){
            for (int x = -area/2; x < area/2; x++){
                answer.Add(new Transform3D(
                    Basis.Identity,
                    new Vector3(x, z, GDLibrary.GetPixelValue(noiseTexture, x, z))
                ));
            }
        }
        return answer.ToArray();
   }
}
