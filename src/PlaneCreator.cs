/*
 * Builds a flat grid Mesh in the XZ plane at height 0, with rows × cols vertices spread over a
 * one-unit square shifted by a pivot, every normal pointing up, and UVs mapped into a given
 * rectangle. The shorter overloads fill in a centred pivot and the full 0–1 UV rectangle.
 */
using UnityEngine;

namespace eldalio.Misc
{
    // Helper class for generating a Plane.
    public class PlaneCreator
    {
        public PlaneCreator()
        {

        }

        // Simple helper method to create a pivot-center plane
        // of given subdiv. Uses default uv Rect and pivot center.
        public static Mesh
        CreatePlane(int rows, int cols)
        {
            return CreatePlane(rows, cols, new Vector2(0.5f, 0.5f));
        }

        // Simple helper method to create a subdivided plane
        // with given pivot point. Uses default uv Rect.
        public static Mesh
        CreatePlane(int rows, int cols, Vector2 pivot)
        {
            return CreatePlane(rows, cols, pivot, new Rect(0, 0, 1, 1));
        }

        // Entry point for generating a subdivided plane.
        public static Mesh
        CreatePlane(int rows, int cols, Vector2 pivot, Rect uvRect)
        {
            // At least two vertices per axis are needed, since positions divide by rows - 1 and
            // cols - 1; smaller grids return null.
            if (rows < 2 || cols < 2) {
                return null;
            }

            Mesh                outMesh     = new Mesh();
            int                 numVertices = (rows * cols);

            Vector3[]           vertices    = new Vector3[numVertices];
            Vector2[]           uv          = new Vector2[numVertices];
            Vector3[]           normals     = new Vector3[numVertices];

            // Six entries are reserved per vertex, more than the 6 × (rows - 1) × (cols - 1)
            // written below; for 3 × 3 that is 54 slots with 24 filled, and the rest stay 0.
            int[]               indices     = new int[(numVertices * 2) * 3];
            int                 curIndex    = 0;

            Vector3             normal      = Vector3.up;

            for (int row = 0; row < rows; row++) {
                float v = (float)row / (float)(rows - 1);
                // With pivot.y 0.5 and rows 3, v takes 0, 0.5 and 1, and the Z positions become
                // -0.5, 0 and 0.5.
                float y = v - pivot.y;

                for (int col = 0; col < cols; col++) {
                    float       u = (float)col / (float)(cols - 1);

                    float       x = u - pivot.x;

                    int         index = (row * cols) + col;

                    vertices[index]     = new Vector3(x, 0, y);
                    normals[index]      = normal;

                    // With uvRect (0.5, 0, 0.5, 1), u running 0 to 1 maps to UV x 0.5 to 1.
                    uv[index]           = new Vector2(uvRect.x + u * uvRect.width, uvRect.y + v * uvRect.height);

                    // Each vertex off the last row and column starts one quad; for cols 3 at index
                    // 0 the corners are 0, 1, 3 and 4, giving triangles (4, 0, 3) and (0, 4, 1).
                    if (row < (rows - 1) && col < (cols - 1)) {
                        int one        = index;
                        int three      = index + cols + 1;
                        int two        = index + cols;
                        int four       = index + 1;

                        indices[curIndex++] = three;
                        indices[curIndex++] = one;
                        indices[curIndex++] = two;

                        indices[curIndex++] = one;
                        indices[curIndex++] = three;
                        indices[curIndex++] = four;
                    }
                }
            }

            outMesh.vertices    = vertices;
            outMesh.uv          = uv;
            outMesh.triangles   = indices;
            outMesh.normals     = normals;

            return outMesh;
        }
    }
}
