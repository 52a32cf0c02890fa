// Stand-in for MonoGame's Assimp model importer, whose libassimp can't be loaded on these
// machines: reads the v and f lines of a Wavefront .obj into one mesh for the stock ModelProcessor.
using System;
using System.Globalization;
using System.IO;
using Microsoft.Xna.Framework.Content.Pipeline;
using Microsoft.Xna.Framework.Content.Pipeline.Graphics;

namespace ContentPipeline
{
    [ContentImporter(".obj", DisplayName = "Wavefront OBJ - Stand-in", DefaultProcessor = "ModelProcessor")]
    public class ObjImporter : ContentImporter<NodeContent>
    {
        public override NodeContent Import(string filename, ContentImporterContext context)
        {
            MeshBuilder builder = MeshBuilder.StartMesh(Path.GetFileNameWithoutExtension(filename));
            builder.SetMaterial(new BasicMaterialContent());
            foreach (string line in File.ReadAllLines(filename))
            {
                string[] parts = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                // Normals, texture coordinates and materials in the file are ignored, which the
                // Assimp importer would read.
                if (parts.Length > 3 && parts[0] == "v")
                    builder.CreatePosition(float.Parse(parts[1], CultureInfo.InvariantCulture),
                        float.Parse(parts[2], CultureInfo.InvariantCulture), float.Parse(parts[3], CultureInfo.InvariantCulture));
                if (parts.Length > 3 && parts[0] == "f")
                {
                    // OBJ faces turn counter-clockwise, XNA's clockwise: fan them the other way round
                    for (int i = 2; i < parts.Length - 1; i++)
                    {
                        builder.AddTriangleVertex(int.Parse(parts[1].Split('/')[0]) - 1);
                        builder.AddTriangleVertex(int.Parse(parts[i + 1].Split('/')[0]) - 1);
                        builder.AddTriangleVertex(int.Parse(parts[i].Split('/')[0]) - 1);
                    }
                }
            }
            // FinishMesh gives each vertex the mean of its faces' normals (MeshHelper.CalculateNormals)
            return builder.FinishMesh();
        }
    }
}
