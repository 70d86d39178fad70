using System;
using System.Windows.Forms;
public class MyDynamicType
{
    private int[] coes;
    private int num1 = 6636321;
    private int num2 = 1193046;
    public MyDynamicType()
    {
        coes = new int[7];
        coes[0] = 33;
        coes[1] = 12;
        coes[2] = 1491;
        coes[3] = 110;
        coes[4] = 5;
        coes[5] = 1552;
        coes[6] = 8;
    }
    public void o(String a, String b)
    {
        long k = 's';
        int tmp = 1;
        foreach (char i in a)
        {
            // tmp starts at 1, so the first character is weighted by coes[1], and the weights
            // cycle every seven characters.
            k += Math.Abs(i * coes[(tmp++) % coes.Length]);
        }
        k += num1;
        k -= num2;
        // For "A": 115 + 65*12 + 6636321 - 1193046 = 5444170.
        if (b == k.ToString())
        {
            MessageBox.Show("Udało się", "ValleRex");
        }
    }
}
