/*
 * Detects crossings between an object's outline segments and map or obstacle segments, all built
 * on LineLineIntersect, and reports one chosen contact point and normal. Each check tests every
 * object line against every map line and keeps the contact whose normal best matches a target
 * direction, which is world up when none is given. An object line that crosses two or more map
 * lines gets special corner handling. checkMapCollisionTwo also records every crossing and
 * searches for a move that clears them, handing it to the Taxi; checkMapCollision reports a
 * rotation point instead; checkObstacleCollision ranks contacts by the obstacle's movement.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using static SpaceTaxi.Game;

namespace SpaceTaxi {
    class Physics {
        /// <summary>
        /// Records which object line crossed which map line and where, so the correction search can
        /// retest exactly those pairs after shifting the object line.
        /// </summary>
        struct IntersectPoint {
            public LineSegment taxiLine;
            public LineSegment mapLine;
            public Vector2 point;
        }
        /// <summary>
        /// Returns true if any object line crosses any map line; normal and collisionPoint hold the
        /// best-matching contact, rotatePoint stays zero, and on a hit the computed correction is
        /// passed to player through setCorrectionMove.
        /// </summary>
        public static bool checkMapCollisionTwo(List<LineSegment> mapLines, List<LineSegment> objectLines, out Vector3 normal, out Vector2 collisionPoint, Vector3 targetNormal, Vector2 position, out Vector2 rotatePoint, Taxi player) {
            bool returnValue = false;
            int collisions = 0;
            normal = Vector3.Zero;
            collisionPoint = Vector2.Zero;
            Vector2 intersectPoint = Vector2.Zero;
            Vector3 intersectNormal = Vector3.Zero;
            rotatePoint = Vector2.Zero;
            //if the user doesn't pass it a targetNormal 
            if (targetNormal.LengthSquared() == 0) {
                //then it falls back to the world up vector
                targetNormal = Vector3.Up;
            }
            targetNormal.Normalize();
            // Starts below -1 so the first crossing always wins, since the dot product of two unit
            // vectors is never below -1.
            float largestDot = -1.1f;

            List<IntersectPoint> intersections = new List<IntersectPoint>(); 

            //for every line of potentially colliding objects
            for (int i = 0; i < objectLines.Count; i++) {
                // The count is kept per object line, so the corner test below fires only when a
                // single object line crosses two or more map lines.
                collisions = 0;
                LineSegment oline = objectLines[i];
                
                //check it against every line of the map
                for (int j = 0; j < mapLines.Count; j++  ) {
                    LineSegment mapLine = mapLines[j];
                    if (LineLineIntersect(oline.a, oline.b, mapLine.a, mapLine.b, ref intersectNormal, out intersectPoint)) {
                        returnValue = true;
                        collisions++;
                        IntersectPoint ip;
                        ip.mapLine = mapLine;
                        ip.taxiLine = oline;
                        ip.point = intersectPoint;
                        intersections.Add(ip);
                        intersectNormal.Normalize();
                        // With the default up vector (0,1,0), a map line whose normal is (0,1,0)
                        // scores 1 and beats one whose normal is (1,0,0), which scores 0.
                        float dot = Vector3.Dot(intersectNormal, targetNormal);
                        if (dot > largestDot) {
                            collisionPoint = intersectPoint;
                            normal = intersectNormal;
                            largestDot = dot;
                            Vector2 vec = (collisionPoint - position);
                            // Flips the normal when it points along the vector from position to
                            // the contact, so the stored normal never points from position toward
                            // the contact.
                            if (Vector3.Dot(new Vector3(vec, 0), normal) > 0) {
                                normal = normal * -1;
                            }
                        }
                        // Corner case: checks whether the straight path from position to either
                        // end of this map line crosses no object line; an end reached that way is
                        // taken as the contact point.
                        if (collisions > 1) {
                            bool okay1 = true;
                            bool okay2 = true;
                            LineSegment line = default(LineSegment);
                            for (int k = 0; k < objectLines.Count; k++) {
                                line = objectLines[k];
                                if (LineLineIntersect(line.a, line.b, position, mapLine.a, ref intersectNormal, out intersectPoint)) {
                                    okay1 = false;
                                }
                                if (LineLineIntersect(line.a, line.b, position, mapLine.b, ref intersectNormal, out intersectPoint)) {
                                    okay2 = false;
                                }
                            }
                            // End a is preferred when both ends qualify.
                            if (okay1 || okay2) {
                                if (okay1) {

                                    collisionPoint = mapLine.a;
                                }
                                else {
                                    collisionPoint = mapLine.b;
                                }
                                // Here the normal comes from the object line, not the map line:
                                // Backward × (x,y,0) is (-y,x,0), the object line's direction
                                // turned a quarter turn, then normalized.
                                normal = Vector3.Cross(Vector3.Backward, new Vector3(oline.b - oline.a, 0));
                                normal.Normalize();
                                returnValue = true;
                                // Leaves only the map-line loop; later object lines are still
                                // tested and can overwrite the contact and normal.
                                break;
                            }
                        }
                    }
                }
            }
            //given a bunch of intersections, will find the correction vector
            Vector2 move = Vector2.Zero;
            Vector2 correctionVec = Vector2.Zero;
            // Each intersection restarts from the taxi's rotate move at its point, so after the
            // loop correctionVec holds only the last intersection's result.
            for (int i = 0; i < intersections.Count; i++) {
                correctionVec = player.getRotateMove(intersections[i].point);

                move = -correctionVec;
                move.X += player.Move.X;
                move.Y += player.Move.Y;

                float sf = 0;
                float bestsf = 10f;
                // Tries tryMove = (correctionVec - player.Move) * sf for sf = 0.4, 0.8 and so on
                // below 10, keeping the first one that isIntersected reports as clear; sf only
                // grows, so later clear scales never replace it. Example: correctionVec (1,0) and
                // Move (0,2) give (0.4,-0.8) at the first step. If no scale clears, the rotate
                // move stays.
                while (sf < 10) {
                    sf += 0.4f;
                    Vector2 tryMove = -move * sf;
                    if (!isIntersected(intersections, tryMove)) {
                        if (sf < bestsf) {
                            correctionVec = tryMove;
                            bestsf = sf;
                        }
                    }
                }
            }
            if (returnValue) {
                // A zero correction means no usable push, so the taxi's turn is reversed and its
                // move cleared; the zero correction is still passed to setCorrectionMove.
                if (correctionVec.LengthSquared() == 0) {
                    player.reverseTurn();
                    player.Move = Vector2.Zero;
                }
                player.setCorrectionMove(correctionVec);
            }
            return returnValue;
        }

        /// <summary>
        /// Returns true if any recorded object line, shifted by correction, still crosses the map
        /// line it hit; other map lines are not rechecked.
        /// </summary>
        static bool isIntersected(List<IntersectPoint> intersections, Vector2 correction) {
            bool ret = false;
            Vector2 intersectPoint = Vector2.Zero;
            Vector3 intersectNormal = Vector3.Zero;
            for (int i = 0; i < intersections.Count; i++) {
                LineSegment taxiLine = intersections[i].taxiLine;
                LineSegment mapLine = intersections[i].mapLine;
                if (LineLineIntersect(taxiLine.a + correction, taxiLine.b + correction, 
                    mapLine.a, mapLine.b, ref intersectNormal, out intersectPoint)) {
                    ret = true;
                }
            }
            return ret;
        }
        /// <summary>
        /// Same contact search as checkMapCollisionTwo but without the correction pass; it also
        /// reports rotatePoint, the crossing farthest from position, or the corner end when the
        /// corner case fires, in which case it returns at once.
        /// </summary>
        public static bool checkMapCollision(List<LineSegment> mapLines, 
            List<LineSegment> objectLines, out Vector3 normal, out Vector2 collisionPoint, 
            Vector3 targetNormal, Vector2 position, out Vector2 rotatePoint) {
            bool returnValue = false;
            int collisions = 0;
            normal = Vector3.Zero;
            collisionPoint = Vector2.Zero;
            Vector2 intersectPoint = Vector2.Zero;
            Vector3 intersectNormal = Vector3.Zero;
            rotatePoint = Vector2.Zero;
            //if the user doesn't pass it a targetNormal 
            if (targetNormal.LengthSquared() == 0) {
                //then it falls back to the world up vector
                targetNormal = Vector3.Up;
            }
            targetNormal.Normalize();
            float largestDot = -1.1f;
            // Starts at 0, so a crossing exactly at position never becomes rotatePoint; squared
            // distances keep the same order as distances.
            float largestDistance = 0;
            //for every line of potentially colliding objects
            for (int i = 0; i < objectLines.Count; i++) {
                collisions = 0;
                LineSegment oline = objectLines[i];
                
                //check it against every line of the map
                for (int j = 0; j < mapLines.Count; j++  ) {
                    LineSegment ln = mapLines[j];
                    if (LineLineIntersect(oline.a, oline.b, ln.a, ln.b, ref intersectNormal, out intersectPoint)) {
                        returnValue = true;
                        collisions++;
                        intersectNormal.Normalize();
                        float dot = Vector3.Dot(intersectNormal, targetNormal);
                        float dis = (intersectPoint - position).LengthSquared();
                        if (dis > largestDistance) {
                            largestDistance = dis;
                            rotatePoint = intersectPoint;
                        }
                        if (dot > largestDot) {
                            collisionPoint = intersectPoint;
                            normal = intersectNormal;
                            largestDot = dot;
                        }
                        if (collisions > 1) {
                            bool okay1 = true;
                            bool okay2 = true;
                            LineSegment line = default(LineSegment);
                            for (int k = 0; k < objectLines.Count; k++) {
                                line = objectLines[k];
                                if (LineLineIntersect(line.a, line.b, position, ln.a, ref intersectNormal, out intersectPoint)) {
                                    okay1 = false;
                                }
                                if (LineLineIntersect(line.a, line.b, position, ln.b, ref intersectNormal, out intersectPoint)) {
                                    okay2 = false;
                                }
                            }
                            if (okay1 || okay2) {
                                if (okay1) {
                                    collisionPoint = ln.a;
                                }
                                else {
                                    collisionPoint = ln.b;
                                }
                                rotatePoint = collisionPoint;
                                normal = Vector3.Cross(Vector3.Backward, new Vector3(oline.b - oline.a, 0));
                                normal.Normalize();
                                return true;
                            }
                        }
                    }
                }
            }
            return returnValue;
        }
        /// <summary>
        /// Same per-line search as checkMapCollision for a MovingObstacle, without rotatePoint or
        /// the corner test from position.
        /// </summary>
        public static bool checkObstacleCollision(List<LineSegment> mapLines,
            List<LineSegment> objectLines, out Vector3 normal, out Vector2 collisionPoint,
            Vector3 targetNormal, MovingObstacle obstacle) {
            bool returnValue = false;
            int collisions = 0;
            normal = Vector3.Zero;
            collisionPoint = Vector2.Zero;
            Vector2 intersectPoint = Vector2.Zero;
            Vector3 intersectNormal = Vector3.Zero;
            //if the user doesn't pass it a targetNormal 
            if (targetNormal.LengthSquared() == 0) {
                //then it falls back to the world up vector
                targetNormal = Vector3.Up;
            }
            targetNormal.Normalize();
            float largestDot = -1.1f;
            //for every line of potentially colliding objects
            for (int i = 0; i < objectLines.Count; i++) {
                collisions = 0;
                LineSegment oline = objectLines[i];
                
                //check it against every line of the map
                for (int j = 0; j < mapLines.Count; j++  ) {
                    LineSegment ln = mapLines[j];
                    if (LineLineIntersect(oline.a, oline.b, ln.a, ln.b, ref intersectNormal, out intersectPoint)) {
                        returnValue = true;
                        collisions++;
                        // updateMove runs for every crossing, and a nonzero MovVector then
                        // replaces targetNormal for this and every later comparison, so contacts
                        // are ranked by how well their normal matches the obstacle's movement.
                        obstacle.updateMove(intersectPoint);
                        if (obstacle.MovVector.LengthSquared() != 0) {
                            targetNormal = new Vector3(obstacle.MovVector, 0);
                        }
                        targetNormal.Normalize();
                        intersectNormal.Normalize();
                        float dot = Vector3.Dot(intersectNormal, targetNormal);
                        if (dot > largestDot) {
                            collisionPoint = intersectPoint;
                            normal = intersectNormal;
                            largestDot = dot;
                        }
                        // From the second crossing of the same object line on, the normal is
                        // overwritten with that line's unit perpendicular: with a-b = (x,y) it is
                        // (-y,x,0) normalized; collisionPoint still holds the best-dot crossing.
                        if (collisions > 1) {
                            Vector3 norm = Vector3.Zero;
                            norm.X = oline.a.X - oline.b.X;
                            norm.Y = oline.a.Y - oline.b.Y;
                            norm.Normalize();
                            normal = Vector3.Cross(Vector3.Backward, norm);
                        }
                    }
                }
            }
            return returnValue;
        }
        /// <summary>
        /// Shared static scratch vector, rewritten on each successful LineLineIntersect call.
        /// </summary>
        static Vector3 mapVector = Vector3.Zero;
        /// <summary>
        /// Solves a + S(b-a) = c + T(d-c); the segments meet only when both S and T lie in [0,1],
        /// ends included. On success point is the crossing and normal is the unnormalized
        /// perpendicular (-y,x,0) of d-c, as long as that segment; on failure normal is left
        /// untouched.
        /// </summary>
        public static bool LineLineIntersect(Vector2 a, Vector2 b, Vector2 c, Vector2 d, ref Vector3 normal, out Vector2 point) {
            point = Vector2.Zero;
            //Given two lines, the function checks if they intersect, if so it returns the point and normal at the intersection.
            double S, T;
            double denom = (b.X - a.X) * (d.Y - c.Y) - (b.Y - a.Y) * (d.X - c.X);
            // A zero denominator means parallel, collinear or zero-length segments, and all of
            // these are reported as no crossing.
            if (denom == 0.0) return false;
            double numerS = (a.Y - c.Y) * (d.X - c.X) - (a.X - c.X) * (d.Y - c.Y);
            S = numerS/denom;
            double numerT = (a.Y - c.Y) * (b.X - a.X) - (a.X - c.X) * (b.Y - a.Y);
            T = numerT/denom;
            // Example: a=(0,-1), b=(0,1), c=(-1,0), d=(1,0) give denom -4, numerS -2 and numerT
            // -2, so S=T=0.5 and the point is (0,0); the normal is Backward × (2,0,0) = (0,2,0).
            if (S < 0 || S > 1 || T < 0 || T > 1) return false;
            point.X = (float)(a.X + (S * (b.X - a.X)));
            point.Y = (float)(a.Y + (S * (b.Y - a.Y)));
            mapVector.X = d.X - c.X;
            mapVector.Y = d.Y - c.Y;
            mapVector.Z = 0;
            normal = Vector3.Cross(Vector3.Backward, mapVector);
            return true;
        }
    }
}
