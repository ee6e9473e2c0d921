// Stand-in for Net3dBool (the studio's fork with Unity Matrix4x4 and UV arrays): Solid keeps a mesh's arrays and
// transforms them; BooleanModeller does no constructive solid geometry: ComposeSolidByMerge and getUnion give both
// solids' triangles together (colours, normals or UVs that only one of them has are left out), getIntersection and
// getDifference give a copy of the first solid unchanged.

namespace Net3dBool
{
    using System;

    using UnityEngine;

    public struct Point3d
    {
        public double x;
        public double y;
        public double z;

        public Point3d(double x, double y, double z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }
    }

    public struct Vector3d
    {
        public double x;
        public double y;
        public double z;

        public Vector3d(double x, double y, double z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }
    }

    public struct Color3f
    {
        public double r;
        public double g;
        public double b;

        public Color3f(double r, double g, double b)
        {
            this.r = r;
            this.g = g;
            this.b = b;
        }
    }

    public class Solid
    {
        private Point3d[] mVertices;
        private int[] mIndices;
        private Color3f[] mColors;
        private Vector3d[] mNormals;
        private Point3d[] mUVMs;

        public Solid(Point3d[] vertices, int[] indices, Color3f[] colors, Vector3d[] normals, Point3d[] uvms)
        {
            mVertices = (Point3d[])vertices.Clone();
            mIndices = (int[])indices.Clone();
            mColors = (Color3f[])colors.Clone();
            mNormals = (Vector3d[])normals.Clone();
            mUVMs = (Point3d[])uvms.Clone();
        }

        public Point3d[] getVertices() { return (Point3d[])mVertices.Clone(); }
        public int[] getIndices() { return (int[])mIndices.Clone(); }
        public Color3f[] getColors() { return (Color3f[])mColors.Clone(); }
        public Vector3d[] getNormals() { return (Vector3d[])mNormals.Clone(); }
        public Point3d[] getUVMs() { return (Point3d[])mUVMs.Clone(); }

        /// <summary> Moves the vertices by the matrix; the normals turn with it (by its inverse transposed) and stay unit long. </summary>
        public void ApplyMatrix(Matrix4x4 matrix)
        {
            for (int i = 0; i < mVertices.Length; i++)
            {
                Vector3 p = matrix.MultiplyPoint3x4(new Vector3((float)mVertices[i].x, (float)mVertices[i].y, (float)mVertices[i].z));
                mVertices[i] = new Point3d(p.x, p.y, p.z);
            }

            Matrix4x4 normalMatrix = matrix.inverse.transpose;
            for (int i = 0; i < mNormals.Length; i++)
            {
                Vector3 n = normalMatrix.MultiplyVector(new Vector3((float)mNormals[i].x, (float)mNormals[i].y, (float)mNormals[i].z)).normalized;
                mNormals[i] = new Vector3d(n.x, n.y, n.z);
            }
        }

        internal static Solid Merge(Solid first, Solid second)
        {
            int count = first.mVertices.Length;
            int[] indices = Join(first.mIndices, second.mIndices);
            for (int i = first.mIndices.Length; i < indices.Length; i++)
            {
                indices[i] += count;
            }

            return new Solid(
                Join(first.mVertices, second.mVertices),
                indices,
                JoinPerVertex(first.mColors, second.mColors, first, second),
                JoinPerVertex(first.mNormals, second.mNormals, first, second),
                JoinPerVertex(first.mUVMs, second.mUVMs, first, second));
        }

        private static T[] Join<T>(T[] first, T[] second)
        {
            T[] joined = new T[first.Length + second.Length];
            Array.Copy(first, joined, first.Length);
            Array.Copy(second, 0, joined, first.Length, second.Length);
            return joined;
        }

        ////-- a per-vertex array only one solid has fully is left out of the merge
        private static T[] JoinPerVertex<T>(T[] first, T[] second, Solid firstSolid, Solid secondSolid)
        {
            if (first.Length != firstSolid.mVertices.Length || second.Length != secondSolid.mVertices.Length)
            {
                return new T[0];
            }

            return Join(first, second);
        }
    }

    public class BooleanModeller
    {
        private Solid mSolid1;
        private Solid mSolid2;

        public BooleanModeller(Solid solid1, Solid solid2)
        {
            mSolid1 = solid1;
            mSolid2 = solid2;
        }

        public static Solid ComposeSolidByMerge(Solid solid1, Solid solid2)
        {
            return Solid.Merge(solid1, solid2);
        }

        /// <summary>
        /// Net3dBool cuts both solids where their surfaces cross and keeps only the outer pieces;
        /// this stub joins the two triangle sets as they are, so faces inside the other solid stay
        /// in the result.
        /// </summary>
        public Solid getUnion()
        {
            return Solid.Merge(mSolid1, mSolid2);
        }

        /// <summary>
        /// Net3dBool returns only the volume the two solids share; this stub never reads mSolid2.
        /// </summary>
        public Solid getIntersection()
        {
            return Copy(mSolid1);
        }

        /// <summary>
        /// Net3dBool takes the second solid's volume away from the first; this stub never reads
        /// mSolid2.
        /// </summary>
        public Solid getDifference()
        {
            return Copy(mSolid1);
        }

        private static Solid Copy(Solid solid)
        {
            return new Solid(solid.getVertices(), solid.getIndices(), solid.getColors(), solid.getNormals(), solid.getUVMs());
        }
    }
}
