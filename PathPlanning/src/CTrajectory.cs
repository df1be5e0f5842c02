/*
 * Holds waypoints as coordinate arrays and one Translation motion segment for each consecutive
 * pair of points. It plans those segments with shared velocity, acceleration and jerk limits. It
 * then evaluates position, velocity and acceleration along the first three segments by summing
 * their overlapping contributions. The areAllPlanned flag links the methods: point edits clear it
 * and allPlan sets it, so posBlendingAt replans only after a change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
 

namespace PathPlanning
{
public class CTrajectory
{


    private List<double[]> Points;
    private List<Translation> CProfile;
    private List<int> Blending;

    /// <summary>
    /// Set by allPlan and cleared by each point change; only posBlendingAt reads it.
    /// </summary>
    private bool areAllPlanned;
    public CTrajectory()
    {
        Points = new List<double[]>(2);
        CProfile = new List<Translation>(1);
        Blending = new List<int>(1);
        areAllPlanned = false;
    }
    public CTrajectory(int numOfPoints)
    {
        Points = new List<double[]>(numOfPoints);
        CProfile = new List<Translation>(numOfPoints - 1);
        Blending = new List<int>(numOfPoints - 1);
        areAllPlanned = false;
    }
    ~CTrajectory()
    {
        
    }

    /// <summary>
    /// Builds a fresh segment from point ith to point ith+1, so ith must be below Points.Count - 1.
    /// It overwrites an existing entry, or appends one when ith equals CProfile.Count.
    /// </summary>
    public void ithPlan(int ith, double T,double V, double A, double J)
    {
        Translation translationToPut = new Translation(Points[ith], Points[ith + 1]);
        translationToPut.Plan(T,V, A, J);
        if (ith < CProfile.Count)
        {
            CProfile[ith] = translationToPut;
        }
        else
        {
            CProfile.Insert(ith, translationToPut);
        }
    }

    public void allPlan(double V, double A, double J)
    {
        for (int i = 0; i < Points.Count-1; i++)
        {
            // Every leg is planned with T passed as 0.0.
            ithPlan(i,0.0, V, A, J);
        }
        areAllPlanned = true;
    }

    /// <summary>
    /// Adds each leg's getTm, so it needs a segment entry for every point pair.
    /// </summary>
    public double getTtotal()
    {
        double Ttotal=0;
        for (int i = 0; i < Points.Count - 1; i++)
        {
            Ttotal = Ttotal + CProfile[i].getTm();
        }
        return Ttotal;
    }

    public double GETTa(int i)
    {
        return CProfile[i].getTa();
    }
    public double GETTm(int i)
    {
        return CProfile[i].getTm();
    }
    public double[] posBlendingAt(double t,double V, double A, double J)
    {
        double[] result = new double[3];
        if (!areAllPlanned)
        {
            allPlan(V, A,J);
        }
        // Leg 1 starts at Tii, half of leg 0's Tm, and leg 2 starts at Tj, which reduces to leg
        // 1's Tm. For Tm values 4 and 6 the starts are 0, 2 and 6. At least three segments, so
        // four points, must exist.
        double Ti = CProfile[0].getTm()/2;
        double Tii = CProfile[0].getTm() - Ti;
        double Tj = Tii + CProfile[1].getTm() - Ti;
        int r;
        for (r = 0; r < 3; r++)
        {
            result[r] = Points[0][r] + CProfile[0].CalDeltaXAt(t)[r] + CProfile[1].CalDeltaXAt(t -Tii)[r] + CProfile[2].CalDeltaXAt(t - Tj)[r];
        }
        return result;
    }

    public double[] velBlendingAt(double t, double V, double A, double J)
    {
        double[] result = new double[3];
        // Unlike posBlendingAt, this replans every leg on each call, whatever the flag says.
        allPlan(V, A, J);
        double Ti = CProfile[0].getTm()/2;
        double Tii = CProfile[0].getTm() - Ti;
        double Tj = Tii + CProfile[1].getTm() - Ti;
        int r;
        for (r = 0; r < 3; r++)
        {
            result[r] = CProfile[0].CalVelAt(t)[r] + CProfile[1].CalVelAt(t - Tii)[r] + CProfile[2].CalVelAt(t - Tj)[r];
        }
        return result;
    }
    public double[] accBlendingAt(double t, double V, double A, double J)
    {
        double[] result = new double[3];
        allPlan(V, A, J);
        double Ti = CProfile[0].getTm()/2;
        double Tii = CProfile[0].getTm() - Ti;
        double Tj = Tii + CProfile[1].getTm() - Ti;
        int r;
        for (r = 0; r < 3; r++)
        {
            result[r] = CProfile[0].CalAccAt(t)[r] + CProfile[1].CalAccAt(t - Tii)[r] + CProfile[2].CalAccAt(t - Tj)[r];
        }
        return result;
    }


    /// <summary>
    /// The second and each later point adds an unplanned Translation, keeping one segment per pair.
    /// </summary>
    public void addPoint(double[] newPoint)
    {
        Points.Add(newPoint);
        if (Points.Count > 1)
        {
            Translation TranslationSegment = new Translation();
            CProfile.Add(TranslationSegment);
        }
        areAllPlanned = false;
    }

    public void insertPoint(int index, double[] newPoint)
    {
        // Like addPoint, this clears the planned flag, so the legs are planned again from the
        // points.
        Points.Insert(index, newPoint);
        areAllPlanned = false;
    }
    public void deletePoint(int index)
    {
        // Only the point list changes here; the first Points.Count - 1 segments are replaced when
        // allPlan next runs.
        Points.RemoveAt(index);
        areAllPlanned = false;
    }
    public double[] getPoint(int index)
    {
        return Points[index];
    }
}
}
