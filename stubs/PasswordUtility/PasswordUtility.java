// Stand-in for the product's password utility (Assets/Jar/PasswordUtility.jar): not the real one,
// whose scheme can't be had here. Its own plain scheme: "decrypt <text>" prints the text decoded
// from Base64 (make one with: printf %s secret | base64). Bad input exits non-zero.
import java.nio.charset.StandardCharsets;
import java.util.Base64;

public class PasswordUtility {
    public static void main(String[] args) {
        if (args.length != 2 || !args[0].equals("decrypt")) {
            System.err.println("usage: java -jar PasswordUtility.jar decrypt <text>");
            System.exit(2);
        }
        System.out.println(new String(Base64.getDecoder().decode(args[1]), StandardCharsets.UTF_8));
    }
}
