#version 330 core

// The quad, from -1 to 1, turned to face the camera around the blip's camera-relative position.
layout(location = 0) in vec3 vertexPosition;

uniform mat4 projectionMatrix;
uniform mat4 viewMatrix;
uniform vec3 blipOffset;
uniform float blipSize;

out vec2 quadPos;

void main()
{
    vec4 centre = viewMatrix * vec4(blipOffset, 1.0);
    quadPos = vertexPosition.xy;
    gl_Position = projectionMatrix * (centre + vec4(vertexPosition.xy * blipSize, 0.0, 0.0));
}
