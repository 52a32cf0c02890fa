// Stand-in for MonoGame's EffectProcessor, which needs Wine and the DirectX shader compiler here:
// packs GLSL source (the vertex shader under #ifdef VERTEX, the fragment shader in the rest) as the
// OpenGL MGFX effect that MonoGame loads, with a parameter for each `uniform vec4 Name[4];` matrix.
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Xna.Framework.Content.Pipeline;
using Microsoft.Xna.Framework.Content.Pipeline.Graphics;
using Microsoft.Xna.Framework.Content.Pipeline.Processors;
using Microsoft.Xna.Framework.Graphics;

namespace ContentPipeline
{
    [ContentProcessor(DisplayName = "GLSL Effect - Stand-in")]
    public class GlslEffectProcessor : ContentProcessor<EffectContent, CompiledEffectContent>
    {
        public override CompiledEffectContent Process(EffectContent input, ContentProcessorContext context)
        {
            string code = input.EffectCode;
            // Only vec4 Name[4] uniforms become parameters, each typed as a float 4x4 matrix;
            // MonoGame's EffectProcessor reflects every parameter of the compiled shader.
            string[] matrices = Regex.Matches(code, @"uniform\s+vec4\s+(\w+)\[4\]").Select(m => m.Groups[1].Value).ToArray();
            string[] attributes = Regex.Matches(code, @"attribute\s+\w+\s+(\w+)").Select(m => m.Groups[1].Value).ToArray();

            MemoryStream stream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(stream);
            writer.Write(Encoding.ASCII.GetBytes("MGFX"));
            writer.Write((byte)10);
            writer.Write((byte)0);
            writer.Write(BitConverter.ToInt32(MD5.HashData(Encoding.UTF8.GetBytes(code)), 0));

            writer.Write(matrices.Length);
            for (int i = 0; i < matrices.Length; i++)
            {
                writer.Write(matrices[i]);
                writer.Write((short)64);
                writer.Write(1);
                writer.Write(i);
                writer.Write((ushort)0);
            }

            writer.Write(2);
            WriteShader(writer, true, "#define VERTEX\n" + code, matrices.Length, attributes);
            // The fragment shader gets no constant buffers, so the matrices reach only the vertex
            // shader.
            WriteShader(writer, false, code, 0, new string[0]);

            writer.Write(matrices.Length);
            foreach (string name in matrices)
            {
                writer.Write((byte)EffectParameterClass.Matrix);
                writer.Write((byte)EffectParameterType.Single);
                writer.Write(name);
                writer.Write("");
                writer.Write(0);
                writer.Write((byte)4);
                writer.Write((byte)4);
                writer.Write(0);
                writer.Write(0);
                for (int i = 0; i < 16; i++)
                    writer.Write(i % 5 == 0 ? 1f : 0f);
            }

            writer.Write(1);
            // Fixed technique and pass names, where MonoGame's processor takes those declared in
            // the .fx source.
            writer.Write("Technique1");
            writer.Write(0);
            writer.Write(1);
            writer.Write("Pass1");
            writer.Write(0);
            writer.Write(0);
            writer.Write(1);
            writer.Write(false);
            writer.Write(false);
            writer.Write(false);
            writer.Write(Encoding.ASCII.GetBytes("MGFX"));
            return new CompiledEffectContent(stream.ToArray());
        }

        static void WriteShader(BinaryWriter writer, bool isVertexShader, string glsl, int constantBuffers, string[] attributes)
        {
            byte[] text = Encoding.ASCII.GetBytes(glsl);
            writer.Write(isVertexShader);
            writer.Write(text.Length);
            writer.Write(text);
            writer.Write((byte)0);
            writer.Write((byte)constantBuffers);
            for (int i = 0; i < constantBuffers; i++)
                writer.Write((byte)i);
            writer.Write((byte)attributes.Length);
            foreach (string name in attributes)
            {
                writer.Write(name);
                // The attribute's name must be a VertexElementUsage member, or Enum.Parse throws.
                writer.Write((byte)Enum.Parse<VertexElementUsage>(name));
                writer.Write((byte)0);
                writer.Write((short)0);
            }
        }
    }
}
