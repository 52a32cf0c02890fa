// Shades the model by its normals against a fixed light.
varying vec3 normal;
#ifdef VERTEX
uniform vec4 World[4];
uniform vec4 View[4];
uniform vec4 Projection[4];
uniform vec4 posFixup;
attribute vec4 Position;
attribute vec3 Normal;

vec4 mul(vec4 p, vec4 m[4]) { return vec4(dot(p, m[0]), dot(p, m[1]), dot(p, m[2]), dot(p, m[3])); }

void main()
{
    gl_Position = mul(mul(mul(Position, World), View), Projection);
    normal = mul(vec4(Normal, 0.0), World).xyz;
    gl_Position.y *= posFixup.y;
    gl_Position.xy += posFixup.zw * gl_Position.ww;
    gl_Position.z = gl_Position.z * 2.0 - gl_Position.w;
}
#else
void main()
{
    float light = max(dot(normalize(normal), normalize(vec3(0.4, 1.0, 0.6))), 0.0);
    gl_FragColor = vec4(vec3(0.9, 0.7, 0.4) * (0.2 + 0.8 * light), 1.0);
}
#endif
